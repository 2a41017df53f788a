// Stand-in for the engine's cameras: nothing is drawn; orthographic views map screen points to the world and back.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public bool orthographic = true;
        public float orthographicSize = 5f;
        public Color backgroundColor;
        public RenderTexture targetTexture;

        public static Camera main
        {
            get
            {
                foreach (GameObject go in Engine.Live())
                {
                    if (go.tag != "MainCamera" || !go.activeInHierarchy)
                        continue;
                    Camera cam = go.GetComponent<Camera>();
                    if (cam != null && cam.enabled)
                        return cam;
                }
                return null;
            }
        }

        public void Render()
        {
        }

        float HalfWidth
        {
            get { return orthographicSize * Screen.width / Screen.height; }
        }

        /// <summary>
        /// The orthographic mapping is used even when orthographic is false, unlike the engine,
        /// which projects through the perspective frustum; Render likewise draws nothing.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float x = (position.x / Screen.width * 2f - 1f) * HalfWidth;
            float y = (position.y / Screen.height * 2f - 1f) * orthographicSize;
            Transform t = transform;
            return t.position + t.right * x + t.up * y + t.forward * position.z;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Transform t = transform;
            Vector3 d = position - t.position;
            float x = Vector3.Dot(d, t.right) / HalfWidth;
            float y = Vector3.Dot(d, t.up) / orthographicSize;
            return new Vector3((x + 1f) * 0.5f * Screen.width, (y + 1f) * 0.5f * Screen.height, Vector3.Dot(d, t.forward));
        }
    }
}
