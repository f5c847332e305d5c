using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

[DebuggerNonUserCode, GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
internal class BELRAVEL_Build_CPPTasks_Strings
{
    private static CultureInfo resourceCulture;
    private static ResourceManager resourceMan;

    internal BELRAVEL_Build_CPPTasks_Strings()
    {
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    internal static CultureInfo Culture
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

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    internal static ResourceManager ResourceManager
    {
        get
        {
            if (object.ReferenceEquals(resourceMan, null))
            {
                ResourceManager manager = new ResourceManager("BELRAVEL.Build.CPPTasks.Strings", typeof(BELRAVEL_Build_CPPTasks_Strings).Assembly);
                resourceMan = manager;
            }
            return resourceMan;
        }
    }

    internal static string BELRAVELMessage_BELRAVEL1000
    {
        get
        {
            return ResourceManager.GetString("BELRAVELMessage.BELRAVEL1000", resourceCulture);
        }
    }
}
