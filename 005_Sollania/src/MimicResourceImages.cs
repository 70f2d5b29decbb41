/*
 * Fetches a named image from project resources; blank keys, missing entries and non-images all
 * give null.
 */
using System.Drawing;

namespace Sollania;

public static class MimicResourceImages
{
    public static Image? TryGet(string resourceKey)
    {
        if (string.IsNullOrWhiteSpace(resourceKey)) return null;

        return Properties.Resources.ResourceManager.GetObject(resourceKey) as Image;
    }
}
