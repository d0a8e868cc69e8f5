using UnityEngine;

[ExecuteInEditMode]
public class UNOShaderData : MonoBehaviour {
	//This script stores additional shader/light properties data for the shaders to use
	public Color UNOShaderShadowColor;
	public float UNOShaderLightmapOpacity;
	// Use this for initialization
	void Start () {
		// Set once in Start, so later changes to these fields have no effect until Start runs
		// again.
		Shader.SetGlobalColor ("_UNOShaderShadowColor", UNOShaderShadowColor);
		Shader.SetGlobalFloat ("_UNOShaderLightmapOpacity", UNOShaderLightmapOpacity);
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
