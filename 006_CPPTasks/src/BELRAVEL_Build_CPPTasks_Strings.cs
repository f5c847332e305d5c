using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Resources;

[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0"), DebuggerNonUserCode]
internal class BELRAVEL_Build_CPPTasks_Strings
{
    private static global::System.Resources.ResourceManager resourceMan;
    private static global::System.Globalization.CultureInfo resourceCulture;
    internal BELRAVEL_Build_CPPTasks_Strings() { }
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    internal static global::System.Resources.ResourceManager ResourceManager
    {
        get
        {
            if (object.ReferenceEquals(resourceMan, null))
            {
                global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("BELRAVEL.Build.CPPTasks.Strings", typeof(BELRAVEL_Build_CPPTasks_Strings).Assembly);
                resourceMan = temp;
            }
            return resourceMan;
        }
    }
    [EditorBrowsable(EditorBrowsableState.Advanced)]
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
    internal static string BELRAVELMessage_BELRAVEL1000
    {
        get
        {
            return ResourceManager.GetString("BELRAVELMessage.BELRAVEL1000", resourceCulture);
        }
    }
}
