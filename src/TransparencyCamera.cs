using UnityEngine;

public class TransparencyCamera : MonoBehaviour
{
    [SerializeField]
    Material m_Material;
    // Start is called before the first frame update
    void Start()
    {

    }
    /// <summary>
    /// Blit runs the rendered image through m_Material's shader into the target. If the material is
    /// null, the image is copied unchanged.
    /// </summary>
    void OnRenderImage(RenderTexture from, RenderTexture to)//必须要用OnRenderImage而不是OnPostRender
    {
        //把摄像机渲染的图像来通过mat进行处理
        //调用材质　然后再调用shader　处理from图像后 输出给to
        Graphics.Blit(from, to, m_Material);
    }
}
