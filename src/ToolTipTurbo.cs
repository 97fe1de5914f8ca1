/*
 * A tooltip variant whose text is always the fixed string "TEST".
 */
using UnityEngine;

public class ToolTipTurbo : ToolTip
{
    public override string getText()
    {        
        return "TEST";
    }
}
