/*
 * Draws a swing trail as a mesh behind the player's weapon. Each frame, Update samples the world
 * positions of the player's descendants named StartPosition and EndPosition into two sliding
 * buffers. While SetSwordLine has the flag on, CreateMesh rebuilds the mesh from those buffers as
 * a strip of quads between the two paths, smoothed with Catmull-Rom curves. An attack that starts
 * with a new weapon type swaps the texture on the object named SwordLine; with the flag off the
 * mesh is cleared.
 */
using UnityEngine;
using System.Collections.Generic;

public class CreateSwordLine : MonoBehaviour 
{
	[SerializeField] List<Vector3> m_verticesLists = new List<Vector3>();
	[SerializeField] List<Vector2> m_uvsLists = new List<Vector2>();
	[SerializeField] List<Vector3> m_startPoints = new List<Vector3>();
	[SerializeField] List<Vector3> m_endPoints = new List<Vector3>();
	[SerializeField] List<int> m_tempTriangles = new List<int>();
	Transform m_startPosition;
	Transform m_endPosition;

	Mesh m_mesh;
	int m_saveMeshNum = 5;
	[SerializeField] int m_faceDivisionNum = 10;
	bool m_isSwordLine;
	[SerializeField] Material m_mat;
	[SerializeField] List<Texture> m_texs = new List<Texture>();
	Constants.AttributeType m_weaponType = Constants.AttributeType.Count;

	void Start () 
	{
		m_mesh = GetComponent<MeshFilter>().mesh; 
		GetComponent<MeshFilter>().GetComponent<Renderer>().sortingLayerName = "UI";
	}

	bool m_attack;
	void Update ()
	{
		// The transforms are looked up again whenever either is missing, and until both are found
		// the rest of Update does not run.
		if(!m_startPosition || !m_endPosition)
		{
            // チュートリアルだったら関係ない
            if (SingletonMonoBehaviour<GarraLix.Scene.SceneManager>.Instance.IsOpenScene("Tutorial"))return;

			if(!PlayerController.IsInstance)return;
			if(!PlayerController.Instance.ActiveWeapon)return;

			var startObj = FindDeep(PlayerController.Instance.Player, "StartPosition");
			var endObj = FindDeep(PlayerController.Instance.Player, "EndPosition");

			if(!startObj || !endObj)return;

			m_startPosition = startObj.transform;
            m_endPosition = endObj.transform;
		}


		if (PlayerController.Instance.isAttacking()) 
		{
			if (!m_attack) 
			{
				if (m_weaponType != PlayerController.Instance.WeaponType) 
				{
					m_weaponType = PlayerController.Instance.WeaponType;
					var swordLineObj = GameObject.Find ("SwordLine");
					if (swordLineObj) 
					{
						var render = swordLineObj.GetComponent<MeshRenderer> ();
						Shader shader = Shader.Find (render.material.shader.name);
						if (shader) 
						{
							render.material.shader = shader;
						}
						// A weapon type with no texture at its own index falls back to the first
						// texture.
						if (m_weaponType >= (Constants.AttributeType)m_texs.Count) 
						{
							render.material.mainTexture = m_texs [0];
						} 
						else 
						{
							render.material.mainTexture = m_texs [(int)m_weaponType];
						}
					}
				}
				m_attack = true;
				SetSwordLine (true);
			}
		}
		else
		{
			if (m_attack) 
			{
				m_attack = false;
				SetSwordLine (false);
			}
		}

		// Keeps at most 3 + m_saveMeshNum samples, 8 by default, dropping the oldest before
		// adding. CreateMesh needs all 8 because its oldest index is Count - 7.
		if (m_startPoints.Count >= (3 + m_saveMeshNum)) 
		{
			m_startPoints.RemoveAt (0);
			m_endPoints.RemoveAt (0);
		}

		m_startPoints.Add (m_startPosition.position);
		m_endPoints.Add (m_endPosition.position);


		if (m_isSwordLine) 
		{
			if (m_startPoints.Count >= (3 + m_saveMeshNum)) 
			{
				CreateMesh ();
			}
		} 
		else 
		{
			if (m_startPoints.Count >= (3 + m_saveMeshNum)) 
			{
				m_mesh.Clear ();						
				m_verticesLists.Clear ();						
				m_uvsLists.Clear ();
			}
		}

		// A full rebuild yields m_saveMeshNum * m_faceDivisionNum * 2 + 2 vertices, which is 5 *
		// 10 * 2 + 2 = 102 by default. This trims the first m_faceDivisionNum entries from the
		// vertex and UV lists and leaves the assigned mesh unchanged.
		if (m_verticesLists.Count >= m_saveMeshNum * (m_faceDivisionNum * 2) + 2) 
		{
			DeleteMesh ();
		}
	}

	void CreateMesh()
	{
		m_mesh.Clear ();						
		m_verticesLists.Clear ();						
		m_uvsLists.Clear ();

		Vector3[] catmull_Start = new Vector3[m_faceDivisionNum];						
		Vector3[] catmull_End = new Vector3[m_faceDivisionNum];

		float currentTime = 0 + 1 / (float)m_faceDivisionNum;						
		int i = 0; 
		int j = 0; 
		int k = 0;

		for (i = 0; i < m_saveMeshNum; i++)
		{
			for (j = 0; j < m_faceDivisionNum - 1; j++) 
			{
				// The newest segment runs from sample Count - 2 to Count - 1 and has no later
				// sample, so its fourth control point is the midpoint of Count - 3 and Count - 1.
				if (i == m_saveMeshNum - 1) 
				{
					catmull_Start [j] = Catmull_Rom (
						m_startPoints [m_startPoints.Count - 3], 
						m_startPoints [m_startPoints.Count - 2], 
						m_startPoints [m_startPoints.Count - 1], 
						(m_startPoints [m_startPoints.Count - 3] + m_startPoints [m_startPoints.Count - 1]) / 2, 
						currentTime);

					catmull_End [j] = Catmull_Rom (
						m_endPoints [m_endPoints.Count - 3], 
						m_endPoints [m_endPoints.Count - 2], 
						m_endPoints [m_endPoints.Count - 1], 
						(m_endPoints [m_endPoints.Count - 3] + m_endPoints [m_endPoints.Count - 1]) / 2, currentTime);
				} 
				else 
				{
					// With 5 saved segments, segment i uses samples Count - (7 - i) to Count - (4
					// - i); for i = 0 the curve runs from Count - 6 to Count - 5 at t = 0.1 to
					// 0.9.
					catmull_Start [j] = Catmull_Rom (
						m_startPoints [m_startPoints.Count - (m_saveMeshNum - i + 2)], 
						m_startPoints [m_startPoints.Count - (m_saveMeshNum - i + 1)], 
						m_startPoints [m_startPoints.Count - (m_saveMeshNum - i)], 
						m_startPoints [m_startPoints.Count - (m_saveMeshNum - i - 1)],
						currentTime);

					catmull_End [j] = Catmull_Rom (
						m_endPoints [m_endPoints.Count - (m_saveMeshNum - i + 2)], 
						m_endPoints [m_endPoints.Count - (m_saveMeshNum - i + 1)], 
						m_endPoints [m_endPoints.Count - (m_saveMeshNum - i)],
						m_endPoints [m_endPoints.Count - (m_saveMeshNum - i - 1)],
						currentTime);
				}

				currentTime += 1 / (float)m_faceDivisionNum;
			}

			// Vertices go in start/end pairs: the first segment adds its opening sample pair, then
			// each segment adds its interior pairs and its closing sample pair, so neighbouring
			// segments share a pair.
			if (i == 0) 
			{
				m_verticesLists.Add (m_startPoints [m_startPoints.Count - (m_saveMeshNum - i + 1)]);
				m_verticesLists.Add (m_endPoints [m_endPoints.Count - (m_saveMeshNum - i + 1)]);
			}

			for (k = 0; k < m_faceDivisionNum - 1; k++) 
			{
				m_verticesLists.Add(catmull_Start[k]);
				m_verticesLists.Add(catmull_End[k]);
			}
			
				m_verticesLists.Add (m_startPoints [m_startPoints.Count - (m_saveMeshNum - i)]);
				m_verticesLists.Add (m_endPoints [m_endPoints.Count - (m_saveMeshNum - i)]);
			

			currentTime = 0 + 1 / (float)m_faceDivisionNum;
		}

		float row = 0;

		for (i = 0; i < m_verticesLists.Count; i++) 
		{
			if (i % 2 == 0) 
			{
				// Even indices are start points with v = 0 and odd indices are end points with v =
				// 1. U grows one step per pair, from 0 to 50 / 50 = 1 across the 51 pairs by
				// default.
				m_uvsLists.Add (new Vector2 (row / (m_saveMeshNum * m_faceDivisionNum), 0));
			}
			else 
			{
				m_uvsLists.Add (new Vector2 (row / (m_saveMeshNum * m_faceDivisionNum), 1));
				row++;
			}
		}

		List<int> m_triangle = new List<int>();
		i = 0;
		j = 0;

		// Each quad joins the pair at i and i + 1 with the next pair at i + 2 and i + 3 using two
		// triangles; the 50 quads end at index 101, the last of 102 vertices.
		for (j = 0; j < m_saveMeshNum * m_faceDivisionNum; j++) 
		{
			
			m_triangle.Add(i);
			m_triangle.Add(i + 1);
			m_triangle.Add(i + 2);
			
			m_triangle.Add(i + 2);
			m_triangle.Add(i + 1);
			m_triangle.Add(i + 3);

			i += 2;
		}

		if (m_isSwordLine) 
		{
			m_mesh.vertices = m_verticesLists.ToArray ();
			m_mesh.uv = m_uvsLists.ToArray ();
			m_mesh.triangles = m_triangle.ToArray ();
			m_mesh.RecalculateBounds ();
			m_mesh.RecalculateNormals ();
		}
	}

	void DeleteMesh() 
	{
		m_verticesLists.RemoveRange (0, m_faceDivisionNum);						
		m_uvsLists.RemoveRange (0, m_faceDivisionNum);
	}

	Vector3 Catmull_Rom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
	{
		// Uniform Catmull-Rom curve between p1 and p2: t = 0 gives p1 and t = 1 gives p2, while p0
		// and p3 shape the tangents.
		return 0.5f * ((2f * p1) + ((-p0 + p2) * t) + ((2f * p0 - 5f * p1 + 4f * p2 - p3) * t * t) + ((-p0 + 3f * p1 - 3f * p2 + p3) * t * t * t));
	}

	public void SetSwordLine(bool swordLineFlag)
	{
		m_isSwordLine = swordLineFlag;
	}

	public static GameObject FindDeep(GameObject self, string name, bool includeInactive = false)
	{
		// The result includes self's own Transform, so self can match too. The first exact name
		// match wins, and inactive objects are skipped unless includeInactive is true.
		var children = self.GetComponentsInChildren<Transform>(includeInactive);
		foreach (var child in children)
		{
			if (child.name == name)
			{
				return child.gameObject;
			}
		}
		return null;
	}
}
