namespace Sollania.Properties;

[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
internal class Resources
{
    private static global::System.Resources.ResourceManager resourceMan;
    private static global::System.Globalization.CultureInfo resourceCulture;

    [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute(
        "Microsoft.Performance",
        "CA1811:AvoidUncalledPrivateCode")]
    internal Resources()
    {
    }

    [global::System.ComponentModel.EditorBrowsableAttribute(
        global::System.ComponentModel.EditorBrowsableState.Advanced)]
    internal static global::System.Resources.ResourceManager ResourceManager
    {
        get
        {
            if (object.ReferenceEquals(resourceMan, null))
            {
                global::System.Resources.ResourceManager temp =
                    new global::System.Resources.ResourceManager("Sollania.Properties.Resources", typeof(Resources).Assembly);
                resourceMan = temp;
            }
            return resourceMan;
        }
    }

    [global::System.ComponentModel.EditorBrowsableAttribute(
        global::System.ComponentModel.EditorBrowsableState.Advanced)]
    internal static global::System.Globalization.CultureInfo Culture
    {
        get
        {
            return resourceCulture;
        }
        set
        {
            resourceCulture = value;
        }
    }

    internal static global::System.Drawing.Bitmap AttempSpray
    {
        get
        {
            object obj =
                ResourceManager.GetObject("AttempSpray", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }
    }

    internal static global::System.Drawing.Bitmap BoilerAcuo1
    {
        get
        {
            object obj =
                ResourceManager.GetObject("BoilerAcuo1", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }
    }

    internal static global::System.Drawing.Bitmap BoilerAcuo2
    {
        get
        {
            object obj =
                ResourceManager.GetObject("BoilerAcuo2", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }
    }

    internal static global::System.Drawing.Bitmap BoilerAcuo3
    {
        get
        {
            object obj =
                ResourceManager.GetObject("BoilerAcuo3", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }
    }

    internal static global::System.Drawing.Bitmap BoilerAcuo4
    {
        get
        {
            object obj =
                ResourceManager.GetObject("BoilerAcuo4", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }
    }

    internal static global::System.Drawing.Bitmap BoilerAcuo5
    {
        get
        {
            object obj =
                ResourceManager.GetObject("BoilerAcuo5", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }
    }

    internal static global::System.Drawing.Bitmap BoilerHumo1
    {
        get
        {
            object obj =
                ResourceManager.GetObject("BoilerHumo1", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }
    }

    internal static global::System.Drawing.Bitmap BelrovanLogo
    {
        get
        {
            object obj = ResourceManager.GetObject("BelrovanLogo", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }
    }

    internal static global::System.Drawing.Bitmap Led1
    {
        get
        {
            object obj = ResourceManager.GetObject("Led1", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }
    }

    internal static global::System.Drawing.Bitmap Led2
    {
        get
        {
            object obj = ResourceManager.GetObject("Led2", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }
    }

    internal static global::System.Drawing.Bitmap SteamRelease
    {
        get
        {
            object obj =
                ResourceManager.GetObject("SteamRelease", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }
    }
}
