/*
 * Android resource identifiers for this library, grouped in nested classes. Each class's static
 * constructor calls ResourceIdManager.UpdateIdValues before its fields are first used, so ids such
 * as device_filter can be corrected at run time. The private constructors stop the nested classes
 * from being instantiated.
 */
using System;

using Android.Content;
using Android.App;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;

namespace ObleMex.Rfid.AsciiProtocol.Connections
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.2.120")]
    public partial class Resource
    {
        static Resource()
        {
            global::Android.Runtime.ResourceIdManager.UpdateIdValues();
        }

        public partial class Xml
        {
            // aapt resource value: 0x7F030000
            public static int device_filter = 2130771968;

            static Xml()
            {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }

            private Xml()
            {
            }
        }

        public partial class Attribute
        {

            static Attribute()
            {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }

            private Attribute()
            {
            }
        }
    }
}
