/*
 * On start, swaps every material on this object's mesh renderer to the shader found by name.
 */
using UnityEngine;

public class ChangeShader : MonoBehaviour
{
    public string shaderName;
    public void Start()
    {
        var materials = this.GetComponent<MeshRenderer>().materials;

        for (int i = 0; i < materials.Length; i++)
        {
            materials[i].shader = Shader.Find(shaderName);
        }
    }
}
