/*
 * On Start, assigns one randomly chosen material from the array to the renderer, doing nothing
 * when the array is null or empty, or when the chosen slot is null.
 */
using UnityEngine;

public class MaterialRandomizer : MonoBehaviour {

    public Renderer mRenderer;
    public Material[] materials;
	// Use this for initialization
	void Start () {
	    if(materials!=null && materials.Length > 0)
        {
            int matindex = RandomModel.Range(0, materials.Length);
            if(materials[matindex]!=null)
            {
                mRenderer.material = materials[matindex];
            }
        }
	}
	
}
