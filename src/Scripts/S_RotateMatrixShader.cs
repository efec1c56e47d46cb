/*
 * Publishes a global _RotateMatrix that scales by tiling, rotates about z by scale degrees per
 * second, then shifts by offset (0.5, 0.5), for any shader that reads it.
 */
using UnityEngine;

public class S_RotateMatrixShader : MonoBehaviour {
	
	private float rotation;
	public float scale = 100f;
	private Vector3 offset = new Vector3( 0.5f, 0.5f, 0f );
	public Vector3 tiling = new Vector3( 0.75f, 0.75f, 0.75f );
	
	void Update() {
		rotation += Time.deltaTime * scale;
		
		Quaternion m_rot_quaternion = Quaternion.Euler( 0f, 0f, rotation );
		Matrix4x4 m_done_matrix = Matrix4x4.TRS( offset, Quaternion.identity, Vector3.one ) * Matrix4x4.TRS( Vector3.zero, m_rot_quaternion, Vector3.one ) * Matrix4x4.TRS( Vector3.zero, Quaternion.identity, tiling );
		Shader.SetGlobalMatrix( "_RotateMatrix", m_done_matrix );
	}
}
