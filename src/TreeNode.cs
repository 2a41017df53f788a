/// <summary>
/// A node of a four-way tree over Blocks, with one child slot per compass direction: north at 0,
/// east at 1, south at 2 and west at 3. A static table of direction names, built by the first node
/// created, labels each child when IndentedToString prints the tree as tab-indented lines of block
/// coordinates.
/// </summary>
public class TreeNode {

    TreeNode[] children;
    private Block block;

    static int NorthIndex = 0;
    static int SouthIndex = 2;
    static int EastIndex = 1;
    static int WestIndex = 3;
    /// <summary>
    /// Shared by all nodes and filled once, holding each slot's name at that slot's index.
    /// </summary>
    static string[] directions;

    public TreeNode()
    {
        children = new TreeNode[4];
        if (directions == null)
        {
            SetUpDirections();
        }
    }

    public TreeNode(Block block)
    {
        this.block = block;
        children = new TreeNode[4];
        if (directions == null)
        {
            SetUpDirections();
        }
    }

    void SetUpDirections()
    {
        directions = new string[4];
        for (int i = 0; i < 4; i++)
        {
            if (NorthIndex == i)
            {
                directions[i] = "North";
            }
            else if (SouthIndex == i)
            {
                directions[i] = "South";
            }
            else if (EastIndex == i)
            {
                directions[i] = "East";
            }
            else if (WestIndex == i)
            {
                directions[i] = "West";
            }
        }
    }

    /// <summary>
    /// Two nodes match when they hold the same Block reference, whatever their children are.
    /// </summary>
    public bool EqualsOther(TreeNode other)
    {
        return block == other.block;
    }

    public Block GetBlock()
    {
        return block;
    }

    public void SetBlock(Block block)
    {
        this.block = block;
    }

    /// <summary>
    /// Returns the node's own array, so writes through it change the children.
    /// </summary>
    public TreeNode[] GetChildren()
    {
        return children;
    }

    public TreeNode GetNorthChild()
    {
        return children[NorthIndex];
    }

    public void SetNorthChild(TreeNode child)
    {
        children[NorthIndex] = child;
    }

    public TreeNode GetEastChild()
    {
        return children[EastIndex];
    }

    public void SetEastChild(TreeNode child)
    {
        children[EastIndex] = child;
    }

    public TreeNode GetSouthChild()
    {
        return children[SouthIndex];
    }

    public void SetSouthChild(TreeNode child)
    {
        children[SouthIndex] = child;
    }

    public TreeNode GetWestChild()
    {
        return children[WestIndex];
    }

    public void SetWestChild(TreeNode child)
    {
        children[WestIndex] = child;
    }

    public override string ToString()
    {
        return IndentedToString(0, "Root");
    }

    /// <summary>
    /// Prints this node at the given depth, then each non-null child one tab deeper, in slot order
    /// N, E, S, W. A root with only an east child gives "Root coordinates : [x, z]", then a tab and
    /// "East coordinates : ...". Every printed node needs a block.
    /// </summary>
    public string IndentedToString(int indent, string nodeName)
    {
        string s = string.Empty;
        for (int i = 0; i < indent; i++)
        {
            s += "\t";
        }
        s += nodeName + " coordinates : [" + GetBlock().GetX() + ", " + GetBlock().GetZ() + "]\n";
        indent++;
        for (int i = 0; i < 4; i++)
        {
            if (children[i] == null)
            {
                continue;
            }
            s += children[i].IndentedToString(indent, directions[i]);
        }
        return s;
    }
}
