using UnityEngine;

public class CameraAspectManager : MonoBehaviour
{
    private int prevWindowWidth;
    private int prevWindowHeight;

    // Changes the aspect ratio for this camera by the provided width:height ratio, leaving blank space either above and below or to each side of the screen
    private void SetAspectRatio(float width, float height)
    {
        Debug.Log("Changing aspect ratio");
        // Desired aspect ratio
        float targetAspect = width / height;
        // The window's aspect ratio
        int windowWidth = Screen.width;
        int windowHeight = Screen.height;
        float windowAspect = (float)windowWidth / windowHeight;
        // Window aspect divided by target aspect. Below 1 the window is taller than 16:9, so the
        // view keeps full width with bars above and below: 1920x1200 gives 1.6 / 1.778 = 0.9,
        // which is height 0.9 at y 0.05.
        float forcedAspect = windowAspect / targetAspect;

        Camera camera = GetComponent<Camera>();
        if (forcedAspect < 1)
        {
            var rect = camera.rect;

            rect.width = 1;
            rect.height = forcedAspect;
            rect.x = 0;
            rect.y = (1 - forcedAspect) / 2;

            camera.rect = rect;
        }
        else
        {
            // Above 1 the window is wider, so the view is narrowed instead: 2560x1080 gives 1.333,
            // which is width 0.75 centred at x 0.125.
            float widthAspect = 1.0f / forcedAspect;

            var rect = camera.rect;

            rect.width = widthAspect;
            rect.height = 1;
            rect.x = (1 - widthAspect) / 2;
            rect.y = 0;

            camera.rect = rect;
        }
        // Stored so that Update recomputes only after the window size changes.
        prevWindowWidth = windowWidth;
        prevWindowHeight = windowHeight;
    }

    private void Start()
    {
        // Scale the camera based on a 16:9 ratio
        SetAspectRatio(16f, 9f);
    }

    void Update()
    {
        int currentWidth = Screen.width;
        int currentHeight = Screen.height;
        if (currentWidth != prevWindowWidth || currentHeight != prevWindowHeight)
        {
            SetAspectRatio(16f, 9f);
        }
    }
}
