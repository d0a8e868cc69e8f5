/*
 * Animates the UV entries listed for one material slot, matId, of an UNOShaderHelper on this
 * object's renderer. Start seeds each scroll entry's offset from the material's current texture
 * offset. LateUpdate then advances scroll offsets and rotation angles by frame time and writes
 * them to the material. Each entry's instantiate flag decides whether the write goes to a
 * per-renderer copy or to the shared material.
 */
using UnityEngine;

public class UNOShaderUVAnimate : MonoBehaviour {
	public UNOShaderHelper compUNOShaderHelper;
	public int matId;
	void Start () {
		// Skipped when the slot has no material, since a missing Unity object converts to false.
		if (GetComponent<Renderer>().sharedMaterials[matId]) {
			for (int i = 0 ; i < compUNOShaderHelper.materialsList[matId].animate.Count ; i++) {
				if (compUNOShaderHelper.materialsList[matId].animate[i].AnimateUV == UNOShaderHelper.UNOShaderHelperData.UNOShaderAnimData.AnimateUVs.Scroll && GetComponent<Renderer>().sharedMaterials[matId].HasProperty(compUNOShaderHelper.materialsList[matId].animate[i].propertyName)) {
					compUNOShaderHelper.materialsList[matId].animate[i].UVOffset = GetComponent<Renderer>().sharedMaterials[matId].GetTextureOffset(compUNOShaderHelper.materialsList[matId].animate[i].propertyName);
				}
			}
		}
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	void LateUpdate () {
		if (GetComponent<Renderer>().sharedMaterials[matId]) {
			for (int i = 0 ; i < compUNOShaderHelper.materialsList[matId].animate.Count ; i++) {
				if (compUNOShaderHelper.materialsList[matId].animate[i].AnimateUV == UNOShaderHelper.UNOShaderHelperData.UNOShaderAnimData.AnimateUVs.Scroll && GetComponent<Renderer>().sharedMaterials[matId].HasProperty(compUNOShaderHelper.materialsList[matId].animate[i].propertyName)) {
					// Speed is multiplied by frame time, so the offset moves by ScrollSpeed per
					// second whatever the frame rate.
					compUNOShaderHelper.materialsList[matId].animate[i].UVOffset += (compUNOShaderHelper.materialsList[matId].animate[i].ScrollSpeed * Time.deltaTime);
					if (compUNOShaderHelper.materialsList[matId].animate[i].instantiate) {
						// Renderer.materials gives this renderer its own material copies; writing
						// to sharedMaterials changes every renderer that uses that material.
						GetComponent<Renderer>().materials[matId].SetTextureOffset(compUNOShaderHelper.materialsList[matId].animate[i].propertyName, compUNOShaderHelper.materialsList[matId].animate[i].UVOffset);
					} else {
						GetComponent<Renderer>().sharedMaterials[matId].SetTextureOffset(compUNOShaderHelper.materialsList[matId].animate[i].propertyName, compUNOShaderHelper.materialsList[matId].animate[i].UVOffset);
					}
				}
				if (compUNOShaderHelper.materialsList[matId].animate[i].AnimateUV == UNOShaderHelper.UNOShaderHelperData.UNOShaderAnimData.AnimateUVs.Rotate) {
					// The matrices combine as originalPos * rotateMatrix * moveToRotatePivot and
					// apply right to left: the pivot is moved to the origin, the point is rotated
					// about Z, then it is moved back. With pivot (0.5, 0.5), UV (1, 0.5) goes to
					// (0.5, 0), turns 90 degrees to (0, 0.5), and ends at (0.5, 1).
					Matrix4x4 moveToRotatePivot = Matrix4x4.TRS (-compUNOShaderHelper.materialsList[matId].animate[i].RotatePivot, Quaternion.identity, Vector3.one);
					// The += stores the running angle back into UVRotate; at RotateSpeed 90 the
					// angle grows by 45 degrees every half second.
					Quaternion rotation = Quaternion.Euler (0, 0, compUNOShaderHelper.materialsList[matId].animate[i].UVRotate += compUNOShaderHelper.materialsList[matId].animate[i].RotateSpeed * Time.deltaTime);
					Matrix4x4 rotateMatrix = Matrix4x4.TRS (Vector3.zero, rotation, Vector3.one);
					Matrix4x4 originalPos = Matrix4x4.TRS (compUNOShaderHelper.materialsList[matId].animate[i].RotatePivot, Quaternion.identity, Vector3.one);
					if (compUNOShaderHelper.materialsList[matId].animate[i].instantiate) {
						GetComponent<Renderer>().materials[matId].SetMatrix(compUNOShaderHelper.materialsList[matId].animate[i].matrix, originalPos * rotateMatrix * moveToRotatePivot);
					} else {
						GetComponent<Renderer>().sharedMaterials[matId].SetMatrix(compUNOShaderHelper.materialsList[matId].animate[i].matrix, originalPos * rotateMatrix * moveToRotatePivot);
					}
				}
			}
		}
	}
}
