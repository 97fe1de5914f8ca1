using UnityEngine;

public class ToolTipTurbo : ToolTip
{
    /// <summary>
    /// Hides ToolTip.getText rather than overriding it, so this version runs only when called
    /// through a ToolTipTurbo reference.
    /// </summary>
    public string getText()
    {        
        return "TEST";
    }
}
