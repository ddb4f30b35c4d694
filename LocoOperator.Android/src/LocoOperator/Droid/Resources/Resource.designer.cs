// Stands in for the Resource.designer.cs that the Android build generates from Resources/ (ids
// numbered as aapt would: one type per class, names in alphabetical order).
[assembly: global::Android.Runtime.ResourceDesignerAttribute("LocoOperator.Droid.Resource", IsApplication = true)]

namespace LocoOperator.Droid
{
    public partial class Resource
    {
        public partial class Drawable
        {
            public const int add = 0x7f020000;
            public const int addloco = 0x7f020001;
            public const int apply_all = 0x7f020002;
            public const int auto_off = 0x7f020003;
            public const int auto_on = 0x7f020004;
            public const int clear = 0x7f020005;
            public const int controlmode_auto = 0x7f020006;
            public const int controlmode_manual = 0x7f020007;
            public const int coupled = 0x7f020008;
            public const int delete = 0x7f020009;
            public const int down = 0x7f02000a;
            public const int drivemode_mainline = 0x7f02000b;
            public const int drivemode_switching = 0x7f02000c;
            public const int dual = 0x7f02000d;
            public const int forward = 0x7f02000e;
            public const int headlight_dim = 0x7f02000f;
            public const int headlight_off = 0x7f020010;
            public const int headlight_on = 0x7f020011;
            public const int icon = 0x7f020012;
            public const int make_permanent = 0x7f020013;
            public const int move_down = 0x7f020014;
            public const int move_up = 0x7f020015;
            public const int rearlight_dim = 0x7f020016;
            public const int rearlight_off = 0x7f020017;
            public const int rearlight_on = 0x7f020018;
            public const int refresh = 0x7f020019;
            public const int release = 0x7f02001a;
            public const int remove = 0x7f02001b;
            public const int restore_factory = 0x7f02001c;
            public const int reverse = 0x7f02001d;
            public const int save = 0x7f02001e;
            public const int scan = 0x7f02001f;
            public const int single = 0x7f020020;
            public const int stop = 0x7f020021;
            public const int tab_consists = 0x7f020022;
            public const int tab_drive = 0x7f020023;
            public const int tab_help = 0x7f020024;
            public const int tab_install = 0x7f020025;
            public const int tab_locos = 0x7f020026;
            public const int tab_settings = 0x7f020027;
            public const int tab_tuning = 0x7f020028;
            public const int telemetry_off = 0x7f020029;
            public const int telemetry_on = 0x7f02002a;
            public const int uncoupled = 0x7f02002b;
            public const int up = 0x7f02002c;
        }

        public partial class Layout
        {
            public const int Tabbar = 0x7f030000;
            public const int Toolbar = 0x7f030001;
        }

        public partial class Style
        {
            public const int MainTheme = 0x7f040000;
            public const int MyTheme_Splash = 0x7f040001;
        }

        public partial class Id
        {
            public const int sliding_tabs = 0x7f050000;
            public const int toolbar = 0x7f050001;
        }
    }
}
