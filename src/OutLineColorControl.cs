/// <summary>
/// Applies ShaderColorControl's set, flash and reset behavior to _OColor.
/// </summary>
public class OutLineColorControl : ShaderColorControl
    {
        protected override void setColorStr()
        {
            m_colorStr = "_OColor";
        }
    }
