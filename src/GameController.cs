/// <summary>
/// The game side the menu drives, found on the object tagged "GameController".
/// </summary>
public interface GameController
{
    void StartGame(MenuControl menu);

    void EndGame();

    int GetScore();

    void UpScore(int amount = 1);

    bool GameActive();

    void RewardVideoWatched();
}
