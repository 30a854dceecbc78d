using UnityEngine;

/// <summary>
/// Takes the car photos shown on the loading cards and the starter pack.
/// </summary>
public class MultiPlayerRenderCamera : MonoBehaviour {
    public Camera renderCamera;

    private static MultiPlayerRenderCamera _instance;

    public static MultiPlayerRenderCamera instance {
        get {
            if (_instance == null) {
                _instance = FindObjectOfType<MultiPlayerRenderCamera>();
            }
            return _instance;
        }
    }

    private void Awake() {
        _instance = this;
    }

    /// <summary>
    /// Renders the camera at once into a new texture of its size; each call gets its own texture.
    /// </summary>
    public Texture getCarTexture(string carModel) {
        RenderTexture photo = new RenderTexture(renderCamera.pixelWidth, renderCamera.pixelHeight, 24);
        photo.name = carModel;
        renderCamera.targetTexture = photo;
        renderCamera.Render();
        renderCamera.targetTexture = null;
        return photo;
    }
}
