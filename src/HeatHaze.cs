/*
 * Turns a plane into a red heat-haze overlay. SetUp must run first, because LateUpdate does
 * nothing until it sets m_play. Each frame the plane follows the camera's x and y, its tint alpha
 * pulses between 0 and TEX_ALPHA_VALUE, and its vertices are lifted by Perlin noise. End either
 * stops at once or fades the wave height and alpha linearly to zero over a given time.
 */
using UnityEngine;

public class HeatHaze : MonoBehaviour
{
    private const float TEX_ALPHA_VALUE = 0.15f;

    [SerializeField]
    private GameObject  m_plane             = null;
    [SerializeField]
    private GameObject  m_camera            = null;
    [SerializeField]
    private float       m_colorSpeed        = 0.001f;
    [SerializeField]
    private float       m_heightScale       = 0.15f;
    [SerializeField]
    private float       m_timeScale         = 0.5f;
    [SerializeField]
    private float       m_noiseScale        = 0.5f;

    //gl_plane用変数
    private Mesh        m_mesh              = null;
    private Vector3[]   m_vertices          = null;
    private Material    m_material          = null;
    private float       m_texAlpha          = 0f;
    private bool        m_reverse           = false;
    private bool        m_playendmode       = false;
    private float       m_time              = 0f;
    private float       m_timeWork          = 0f;
    private bool        m_play              = false;
    private float       m_workTexAlpha      = 0f;
    private Vector3[]   m_workvertices      = null;
    private int         m_propertyId_Color  = -1;

    /// <summary>
    /// Static, so every HeatHaze shares it and the last Awake to run sets it. The fade in End
    /// scales from this saved value, not from the current m_heightScale, and SetUp restores
    /// m_heightScale from it.
    /// </summary>
    private static  float   m_saveHeightScale   = 0f;

    private void Awake()
    {
        //起動時にインスペクター上に表示される値を保存しておく
        m_saveHeightScale = m_heightScale;
    }

    // オブジェクトが破棄された時
    private void OnDestroy()
    {
        m_play = false;
    }

    public void SetUp()
    {
        // Later calls keep the mesh, material and vertex buffers and only restart timing and the
        // wave height. m_texAlpha and m_reverse carry over, so the pulse resumes where it stopped.
        if( m_mesh != null && m_vertices != null )
        {
            m_heightScale = m_saveHeightScale;
            m_time = 0f;
            m_timeWork = 0f;
            m_playendmode = false;
            m_play = true;
            return;
        }

        // MeshFilter.mesh gives this object its own mesh instance, and its vertices are kept as
        // the rest shape. Each frame's offsets are computed from that rest shape, so they never
        // accumulate.
        m_mesh = this.m_plane.GetComponent<MeshFilter>().mesh;
        m_vertices = this.m_mesh.vertices;

        // -セット-
        {
            MeshRenderer renderer = this.gameObject.GetComponent<MeshRenderer>();
            if( renderer != null )
            {
                // The shader is looked up again by its own name and assigned back. The _Color id
                // is only set when that lookup succeeds.
                var shader = Shader.Find(renderer.material.shader.name);
                if (shader)
                {
                    renderer.material.shader = shader;
                    m_propertyId_Color = Shader.PropertyToID("_Color");
                }
            }
            // マテリアルを取得
            this.m_material = this.m_plane.GetComponent<Renderer>().material;
            // UIレイヤーで表示する
            this.m_plane.GetComponent<Renderer>().sortingLayerName = "UI";
        }

        m_time = 0f;
        m_timeWork = 0f;
        m_playendmode = false;
        m_play = true;
        // Allocated once and reused every frame as the displaced vertex buffer.
        m_workvertices = new Vector3[m_vertices.Length];
    }

    public void End( float time = 0f )
    {
        // With a time of 0 or less, play stops here, so LateUpdate returns early and never divides
        // by the zero m_time.
        if( time <= 0f )
        { 
            m_play = false;
        }
        m_playendmode = true;
        // m_time keeps the total fade length, while m_timeWork counts down toward zero.
        m_time = m_timeWork = time;
        // The alpha at the moment End is called becomes the starting point of the fade.
        m_workTexAlpha = this.m_texAlpha;
    }

    void LateUpdate()
    {

        if (!m_play)
        {
            return;
        }
        // -位置調整-
        this.m_plane.transform.localPosition = new Vector3(m_camera.transform.localPosition.x, m_camera.transform.localPosition.y, -3f);

        float color_speed = m_colorSpeed;
        // 終了モードでない場合カラーを変化させる
        if( false == m_playendmode )
        {
            // The alpha changes by m_colorSpeed per frame, not per second. With the defaults it
            // rises over about 150 frames to 0.15, then falls over about 150 frames.
            if( false == this.m_reverse ) 
            {
                this.m_texAlpha += color_speed;
                if( this.m_texAlpha >= TEX_ALPHA_VALUE )
                {
                    this.m_texAlpha = TEX_ALPHA_VALUE;
                    this.m_reverse = !this.m_reverse;
                }
            }
            else 
            {
                this.m_texAlpha -= color_speed;
                if( this.m_texAlpha <= 0f )
                {
                    this.m_texAlpha = 0f;
                    this.m_reverse = !this.m_reverse;
                }
            }
        }
        Color cl = new Color(1f, 0f, 0f, m_texAlpha);
        // -変更色を反映-

        //ここではShaderLabの名前を
        //_Color:ColorとしてるのでColorにセット
        m_material.SetColor(m_propertyId_Color, cl);

        // -ゆらゆら計算-
        float time = Time.time * m_timeScale;
        // Noise is sampled at each vertex's x and z, shifted by scaled time, so the pattern
        // drifts. Its value, mostly between 0 and 1, times m_heightScale lifts the vertex along y.
        for( int i = 0; i < this.m_vertices.Length; i++ )
        {
            Vector3     vert    = this.m_vertices[i];
            float       dist    = Mathf.PerlinNoise( ( vert.x * m_noiseScale ) + time, ( vert.z * m_noiseScale ) + time ) * m_heightScale;
            m_workvertices[i] = this.m_vertices[i] + new Vector3( 0, dist ,0 );
        }

        // -生成-
        this.m_mesh.vertices = m_workvertices;
        // Normals are rebuilt because the vertex positions changed.
        this.m_mesh.RecalculateNormals();

        if( m_playendmode )
        {
            // The height set here is used by the next frame's displacement. For example, with
            // End(2) and a saved height of 0.15, one second in gives 0.15 × 1/2 = 0.075.
            float f = m_saveHeightScale * ( m_timeWork / m_time );
            if( f <= 0f ) { f = 0f; }
            m_heightScale = f;

            f = m_workTexAlpha * ( m_timeWork / m_time );
            if( f <= 0f ) { f = 0f; }
            m_texAlpha = f;
            m_timeWork -= Time.deltaTime;
            // Once the countdown passes zero, play stops and the mesh keeps the last frame's
            // displaced vertices.
            if( m_timeWork < 0f )
            {
                m_heightScale = 0f;
                m_workTexAlpha = 0f;
                m_playendmode = false;
                m_play = false;
            }
        }
    }
}
