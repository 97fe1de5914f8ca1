using UnityEngine;
using UnityEngine.SceneManagement;

//tells the world services whether a tip is currently for the user
public interface WorldTipRequestor
{
    //tells the tip manager whether the tip is valid (occurs in the game scene, only on game tutorial step, etc)
    bool IsTipValid(WorldTipManager.TipType tip);
}
