/*
 * Acts as a box that keeps nothing: each resource handed in is sold at once through
 * CursorPlacement, so addResource always accepts; the tooltip is fixed, and IsTipValid answers
 * false so queued loader or unloader requests for it are discarded.
 */
using UnityEngine;

public class BoxContainerAutosell : BoxContainer {
    void Start () {

    }

    void Update () {

    }

    public override bool addResource(Resource.ResourceType incomingResource)
    {
        CursorPlacement.getInstance().SellResource(incomingResource, 1, false);
        return true;
    }

    public override string getTooltip()
    {
        return S._("Autosell Box");
    }

    public override int getValue()
    {
        int newVal = 0;
        if (resourceQuantity == 0)
        {
            return 1;
        }
        else
        {
            newVal = resourceQuantity * Resource.getResourceValue(resourceType);
            return newVal;
        }
    }

    public override bool IsTipValid(WorldTipManager.TipType tip) {
        return false;
    }
}
