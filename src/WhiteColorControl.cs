/// <summary>
/// Applies ShaderColorControl's set, flash and reset behavior to _WColor.
/// </summary>
public class WhiteColorControl : ShaderColorControl {
    protected override void setColorStr()
    {
        m_colorStr = "_WColor";
    }
}
