/*
 * Hover tip showing server state, read from the target image's red channel.
 */
using UnityEngine;
using UnityEngine.UI;

public class HoverTipCustom : HoverTipGeneric
{
    [SerializeField] private Image target;

    protected override string Message()
    {
        // Any nonzero red counts as offline.
        if (this.target.color.r != 0)
        {
            return "Server Offline";
        }
        return "Server Online";
    }
}
