/*
 * A static bridge from managed code to Native. Each method fetches the current app, main frame,
 * active doc or view from Native at call time and passes it to the matching Native operation. The
 * operations cover progress display and the splash screen, automation flags, document actions and
 * linear units. The class also holds process-wide state: the closing flag and the global options
 * hook. It also declares the command id and rule type enumerations.
 */
using System.Runtime.InteropServices;
using Autodesk.Pelvotor.Api;
using Autodesk.Pelvotor.Gui;
using Autodesk.Pelvotor.Gui.Interface;

namespace Autodesk.Pelvotor.OdViewDll
{
    /// <summary>
    /// All members are static, and no object pointer is cached between calls, so each call sees
    /// whatever Native reports as current at that moment.
    /// </summary>
    public class Bridge
    {
        // Methods
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool IsAutomated()
        {
            // The U1 attribute above marshals the result as a one-byte bool for native callers;
            // the value itself comes straight from Native.
            return Native.IsAutomated();
        }

        /// <summary>
        /// Prefers the main frame: when one exists its progress is hidden, and when none exists yet
        /// the splash screen is removed instead, so the call does something in either start-up
        /// phase.
        /// </summary>
        public static unsafe void HideProgress()
        {
            // The pointer from GetMainFrame is reinterpreted as Frame*; the null test below
            // decides which branch runs.
            Frame* frame = (Frame*)Native.GetMainFrame();
            if (frame != null)
                Native.HideFrameProgress(frame);
            else
            {
                // Only reached when there is no main frame; a null app as well leaves nothing to
                // hide.
                App* app = Native.GetApp();
                if (app != null)
                    Native.RemoveSplashScreen(app);
            }
        }

        /// <summary>
        /// Unlike HideProgress there is no splash-screen branch: with no main frame this call does
        /// nothing.
        /// </summary>
        public static unsafe void ShowProgress()
        {
            Frame* frame = (Frame*)Native.GetMainFrame();
            if (frame != null)
                Native.ShowFrameProgress(frame);
        }

        /// <summary>
        /// The same removal as the fallback branch of HideProgress, but run whether or not a main
        /// frame exists.
        /// </summary>
        static public unsafe void RemoveSplashScreen()
        {
            App* app = Native.GetApp();
            if (app != null)
                Native.RemoveSplashScreen(app);
        }

        static public void EnableProgressWhenAutomated()
        {
            // Enable and Disable only forward to Native; the state they switch is held there, not
            // in Bridge.
            Native.EnableProgressWhenAutomated();
        }

        static public void DisableProgressWhenAutomated()
        {
            Native.DisableProgressWhenAutomated();
        }
        [return: MarshalAs(UnmanagedType.U1)]
        static public bool IsCOMAutomationAction()
        {
            return Native.IsCOMAutomationAction();
        }

        /// <summary>
        /// The flag is marshalled as one byte, the same shape IsCOMAutomationAction returns.
        /// </summary>
        static public void SetCOMAutomationAction([MarshalAs(UnmanagedType.U1)] bool b)
        {
            Native.SetCOMAutomationAction(b);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        static public unsafe bool IsSplashScreenDisplayed()
        {
            App* app = Native.GetApp();
            // With no app the answer is false, and IsSplashScreenDisplayed is not called.
            return app != null ? Native.IsSplashScreenDisplayed(app) : false;
        }

        static public unsafe void DisplayDADialog()
        {
            // Passes the current main frame and false straight to Native.
            Native.DisplayDADialog((Frame*)Native.GetMainFrame(), false);
        }

        static public unsafe void DoAppend()
        {
            // The active document is passed on as DocState*, as fetched.
            DocState* doc = (DocState*)Native.GetActiveDoc();
            Native.DoAppend(doc);
        }

        /// <summary>
        /// Follows the chain active doc, then its active view, then that view's edit viewer, and
        /// returns null at the first missing link; with a doc open but no active view, for example,
        /// the result is null and GetEditViewer is never called.
        /// </summary>
        static public unsafe LcOmViewer* EditViewer()
        {
            Doc* doc = (Doc*)Native.GetActiveDoc();

            if (doc == null)
                return null;

            // The doc pointer is reinterpreted as LcOmDoc* for the view lookup and the view as
            // LcOmView* below; the casts change only the pointer's static type.
            View* view = (View*)Native.GetActiveView((LcOmDoc*)doc);

            if (view == null)
                return null;

            return Native.GetEditViewer((LcOmView*)view);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        static public unsafe bool CanCloseDoc()
        {
            // The answer comes from Native for the active document, passed as DocState*.
            return Native.CanCloseDoc((DocState*)Native.GetActiveDoc());
        }

        // Attributes
        public static bool Closing
        {
            // Closing only stores and returns a static flag, with no side effect in Bridge; the U1
            // attributes give it a one-byte bool shape for native callers.
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return Bridge.s_closing;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                Bridge.s_closing = value;
            }
        }

        static public unsafe void OnActivateApp([MarshalAs(UnmanagedType.U1)] bool active)
        {
            // The activation state is forwarded together with the object from GetWinApp.
            Native.OnActivateApp(Native.GetWinApp(), active);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        static public bool IsInAppEnableWindowCode()
        {
            return Native.IsInAppEnableWindowCode();
        }

        static public unsafe void QuickFindNext()
        {
            Native.QuickFindNext((Doc*)Native.GetActiveDoc());
        }

        static public unsafe Units GetPartitionLinearUnits()
        {
            // The three calls are chained directly; GetPartitionLinearUnitsSafe is the variant
            // that tests the doc and the partition before reading units.
            return Native.GetLinearUnits(Native.GetPartition((DocState*)Native.GetActiveDoc()));
        }

        /// <summary>
        /// Returns false, with into left at default(Units), when there is no active doc or it has
        /// no partition; true means into holds that partition's linear units.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        static public unsafe bool GetPartitionLinearUnitsSafe(out Units into)
        {
            // Set first because an out parameter must be assigned on every return path, the two
            // early false returns included.
            into = default(Units);

            // Fetched as Doc* for the null test, then the same pointer is reinterpreted as
            // DocState* for GetPartition.
            Doc* doc = (Doc*)Native.GetActiveDoc();
            if (doc == null)
                return false;

            LcOaPartition* partition = Native.GetPartition((DocState*)doc);
            if (partition == null)
                return false;

            into = Native.GetLinearUnits(partition);
            return true;
        }

        // Attributes
        public static GlobalOptionsHook GlobalOptionsHookFunc
        {
            // Null until a hook is assigned; the setter replaces any earlier hook rather than
            // adding to it.
            get
            {
                return s_globalopts_hook;
            }
            set
            {
                s_globalopts_hook = value;
            }
        }
        
        [return: MarshalAs(UnmanagedType.U1)]
        static public unsafe bool IsMRUDisabled()
        {
            // Native answers for the active document, passed as DocState*.
            return Native.IsMRUDisabled((DocState*)Native.GetActiveDoc());
        }

        // Implementation
        public enum ECmdId
        {
            /// <summary>
            /// CommandId_None is 0; every other member carries an explicit number, so renumbering a
            /// member changes the int its name converts to.
            /// </summary>
            CommandId_None = 0,

            /// <summary>
            /// PRINTMENU and PRINT share 57607, as OPENMENU and OPEN share 57601 and PUBLISHMENU
            /// and PUBLISH share 32895; such aliases compare equal, and ToString or Enum.GetName on
            /// a shared value may give either name, so code should not depend on the name of such a
            /// value.
            /// </summary>
            RoamerGUI_FILE_PRINTMENU = 57607,
            RoamerGUI_FILE_PRINT = 57607,
            RoamerGUI_FILE_PRINT_PREVIEW = 57609,
            RoamerGUI_FILE_PRINT_SETUP = 57606,
            RoamerGUI_FILE_NEW = 57600,
            RoamerGUI_FILE_OPENMENU = 57601,
            RoamerGUI_FILE_OPEN = 57601,
            RoamerGUI_FILE_OPENSAMPLEFILES = 32899,
            RoamerGUI_FILE_SEND_MAIL = 57612,
            RoamerGUI_FILE_SAVE = 57603,
            RoamerGUI_FILE_SAVE_AS = 57604,
            RoamerGUI_FILE_REFRESH = 43557,
            RoamerGUI_FILE_OPEN_URL = 32896,
            RoamerGUI_FILE_APPEND = 32788,
            RoamerGUI_FILE_MERGE = 43558,
            RoamerGUI_FILE_PUBLISHMENU = 32895,
            RoamerGUI_FILE_PUBLISH = 32895,

            RoamerGUI_APP_EXIT = 57665,

            RoamerGUI_EDIT_DELETE = 32797,
            RoamerGUI_EDIT_UNDO = 57643,
            RoamerGUI_EDIT_REDO = 57644,
            RoamerGUI_QUICK_FIND_DLG = 43468,
            RoamerGUI_QUICK_FIND_NEXT = 43469,
            RoamerGUI_EDIT_HIDE = 32794,
            RoamerGUI_EDIT_FORCE = 32791,
            RoamerGUI_EDIT_HIDE_UNSELECTED = 43288,
            RoamerGUI_EDIT_UNFORCE = 32796,
            RoamerGUI_EDIT_UNHIDE = 32795,
            RoamerGUI_EDIT_SELECT_ALL = 57642,
            RoamerGUI_EDIT_SELECT_NONE = 32800,
            RoamerGUI_EDIT_SELECT_INVERT = 43208,
            RoamerGUI_EDIT_SELECT_INSTANCES = 43209,
            RoamerGUI_EDIT_SELECT_USER_NAME = 43210,
            RoamerGUI_EDIT_SELECT_CLASS_NAME = 43211,
            RoamerGUI_EDIT_SORT = 43576,
            RoamerGUI_EDIT_FILE_TRANSFORM = 43322,
            RoamerGUI_EDIT_COPY_NAME = 61451,

            RoamerGUI_CONTEXT_SELECT = 43320,
            RoamerGUI_CONTEXT_FOCUS = 43568,

            RoamerGUI_SET_SELECTION_RESOLUTION_FILE = 43400,
            RoamerGUI_SET_SELECTION_RESOLUTION_LAYER = 43401,
            RoamerGUI_SET_SELECTION_RESOLUTION_FIRST_OBJECT = 43405,
            RoamerGUI_SET_SELECTION_RESOLUTION_LAST_OBJECT = 43407,
            RoamerGUI_SET_SELECTION_RESOLUTION_GEOMETRY = 43404,
            RoamerGUI_SET_SELECTION_RESOLUTION_LAST_UNIQUE = 43402,

            RoamerGUI_EDIT_OVERRIDE_COLOUR = 32832,
            RoamerGUI_EDIT_OVERRIDE_TRANSPARENCY = 43156,
            RoamerGUI_EDIT_OVERRIDE_TRANSFORM = 43564,

            RoamerGUI_EDIT_RESET_COLOUR = 32833,
            RoamerGUI_EDIT_RESET_HYPERLINKS = 32897,
            RoamerGUI_EDIT_RESET_MOVED = 43218,
            RoamerGUI_EDIT_RESET_ALL_COLOURS = 32834,
            RoamerGUI_EDIT_RESET_ALL_HYPERLINKS = 32898,
            RoamerGUI_EDIT_RESET_ALL_MOVED = 43217,

            /// <summary>
            /// Members are grouped by area, not sorted by value: WALK, 43012, comes before EXAMINE,
            /// 43011, so no ordering or range test over the values holds.
            /// </summary>
            RoamerGUI_OM_MODE_WALK = 43012,
            RoamerGUI_OM_MODE_EXAMINE = 43011,
            RoamerGUI_OM_MODE_PAN = 43125,
            RoamerGUI_OM_MODE_FLY = 43031,
            RoamerGUI_OM_MODE_SWIVEL = 43029,
            RoamerGUI_OM_MODE_TURNTABLE = 43034,
            RoamerGUI_OM_MODE_ORBIT = 43127,
            RoamerGUI_OM_MODE_ZOOM = 43126,
            RoamerGUI_OM_MODE_ZOOM_BOX = 43128,

            RoamerGUI_MODE_SELECT = 32790,
            RoamerGUI_MODE_SELECT_BOX = 43408,
            RoamerGUI_LOOK_FROM_BACK = 32807,
            RoamerGUI_LOOK_FROM_BOTTOM = 32803,
            RoamerGUI_LOOK_FROM_FRONT = 32806,
            RoamerGUI_LOOK_FROM_LEFT = 32804,
            RoamerGUI_LOOK_FROM_RIGHT = 32805,
            RoamerGUI_LOOK_FROM_TOP = 32802,

            RoamerGUI_OM_VIEW_ALL = 43000,
            RoamerGUI_VIEW_SELECTED = 32798,
            RoamerGUI_OM_FOCUS = 43116,
            RoamerGUI_OM_HOLD_OBJECT = 43215,
            RoamerGUI_OM_CAMERA_PERSPECTIVE = 43025,
            RoamerGUI_OM_CAMERA_ORTHOGRAPHIC = 43026,
            RoamerGUI_VIEW_FULLSCREEN = 43571,
            RoamerGUI_VIEW_RENDERWND_OPTS = 43567,
            RoamerGUI_VIEW_STEREO = 43572,
            RoamerGUI_VIEW_STEREO_OPTIONS = 43573,
            RoamerGUI_VIEW_SCENE_STATS = 32787,

            RoamerGUI_OM_SET_UP = 43036,
            RoamerGUI_SET_UP_MINUS_X = 32810,
            RoamerGUI_SET_UP_MINUS_Y = 32812,
            RoamerGUI_SET_UP_MINUS_Z = 32814,
            RoamerGUI_SET_UP_PLUS_X = 32809,
            RoamerGUI_SET_UP_PLUS_Y = 32811,
            RoamerGUI_SET_UP_PLUS_Z = 32813,

            RoamerGUI_OM_VP_EDIT = 43117,
            RoamerGUI_OM_LIGHT_NO = 43019,
            RoamerGUI_OM_LIGHT_HEAD = 43020,
            RoamerGUI_OM_LIGHT_USER = 43021,
            RoamerGUI_OM_LIGHT_FULL = 43467,
            RoamerGUI_OM_RENDER_FULL = 43015,
            RoamerGUI_OM_RENDER_HLINE = 43013,
            RoamerGUI_OM_RENDER_SHADED = 43017,
            RoamerGUI_OM_RENDER_WIRE = 43018,
            RoamerGUI_OM_PRIMITIVE_TRIANGLES = 43428,
            RoamerGUI_OM_PRIMITIVE_LINES = 43429,
            RoamerGUI_OM_PRIMITIVE_POINTS = 43430,
            RoamerGUI_OM_PRIMITIVE_SNAP_POINTS = 43444,
            RoamerGUI_OM_PRIMITIVE_TEXT = 43605,
            RoamerGUI_OM_COLLISION_DETECTION = 43483,
            RoamerGUI_OM_AUTO_CROUCH = 43556,
            RoamerGUI_OM_GRAVITY = 43484,
            RoamerGUI_OM_THIRD_PERSON = 43485,

            RoamerGUI_OM_STRAIGHTEN = 43023,
            RoamerGUI_OM_ALIGN_X = 43001,
            RoamerGUI_OM_ALIGN_Y = 43002,
            RoamerGUI_OM_ALIGN_Z = 43004,

            RoamerGUI_OM_ANIM_REVERSE_PLAY = 43186,
            RoamerGUI_OM_ANIM_STEP_BACK = 43202,
            RoamerGUI_OM_ANIM_REWIND = 43185,
            RoamerGUI_OM_ANIM_STOP = 43195,
            RoamerGUI_OM_ANIM_PAUSE = 43187,
            RoamerGUI_OM_ANIM_RECORD = 43193,
            RoamerGUI_OM_ANIM_PLAY = 43188,
            RoamerGUI_OM_ANIM_FFORWARD = 43196,
            RoamerGUI_OM_ANIM_STEP_FORWARD = 43201,
            RoamerGUI_OM_ANIM_DROPDOWN = 43325,
            RoamerGUI_OM_VP_ORG_NEW = 43165,
            RoamerGUI_OM_VP_ORG_NEW_FOLDER = 43355,
            RoamerGUI_OM_VP_ADD_ANIM = 43184,
            RoamerGUI_OM_VP_ADD_CUT = 43220,
            RoamerGUI_OM_COPY_VIEW = 43221,
            RoamerGUI_OM_VP_ORG_EDIT = 43167,
            RoamerGUI_OM_VP_ORG_UPDATE = 43166,
            RoamerGUI_OM_VP_TRANSFORM = 43600,
            RoamerGUI_OM_VP_DELETE = 43183,
            RoamerGUI_OM_VP_RENAME = 43471,
            RoamerGUI_OM_VP_COPY_NAME = 61452,
            RoamerGUI_OM_VP_SORT = 43577,
            RoamerGUI_OM_VP_ADD_COMMENT = 61453,

            RoamerGUI_OM_MEASURE_PT_TO_PT = 43273,
            RoamerGUI_OM_MEASURE_PT_TO_MANY_PT = 43277,
            RoamerGUI_OM_MEASURE_PT_STRING = 43275,
            RoamerGUI_OM_MEASURE_ACCUM_PT = 43276,
            RoamerGUI_OM_MEASURE_ANGLE = 43465,
            RoamerGUI_OM_MEASURE_AREA = 43466,
            RoamerGUI_OM_MEASURE_TRANSFORM = 43562,
            RoamerGUI_OM_MEASURE_NAV = 43279,
            RoamerGUI_MEASURE_SHORTESTDIST = 43565,
            RoamerGUI_OM_MEASURE_TOREDLINE = 43579,

            RoamerGUI_REVIEW_LINKS_ADDLINKS = 43368,
            RoamerGUI_OM_HYPERLINKS_EDIT = 43333,

            RoamerGUI_TAGS_MNU_FIND = 43496,
            RoamerGUI_TAGS_MNU_CURRENT = 43499,
            RoamerGUI_TAGS_MNU_FIND_FIRST = 43500,
            RoamerGUI_TAGS_MNU_FIND_LAST = 43501,
            RoamerGUI_TAGS_MNU_PREV = 43497,
            RoamerGUI_TAGS_MNU_NEXT = 43498,
            RoamerGUI_REVIEW_RENUMBER_IDS = 43569,
            RoamerGUI_REVIEW_RENUMBER_TAG_IDS = 43574,

            RoamerGUI_OM_TRACKBACK = 43575,
            RoamerGUI_MSG_ADD_COMMENT = 43245,
            RoamerGUI_MSG_EDIT_COMMENT = 43502,
            RoamerGUI_MSG_DELETE_COMMENT = 43246,

            RoamerGUI_MODE_DIMENSION = 43157,
            RoamerGUI_OM_HYPERLINK = 43256,
            RoamerGUI_OM_SMARTTAGS = 43449,
            RoamerGUI_EDIT_LIGHTING = 32835,
            RoamerGUI_DataTools = 43601,

            RoamerGUI_HELP = 57670,
            RoamerGUI_HELP_FINDER = 57667,
            RoamerGUI_CONTEXT_HELP = 57669,
            RoamerGUI_HELP_WEB = 43463,
            RoamerGUI_HELP_LICENSE = 43145,
            RoamerGUI_SPEED_SYSTEM_INFO = 43226,
            RoamerGUI_SPEED_BENCHMARK = 43224,
            RoamerGUI_SPEED_TIME_ANIM = 43225,
            RoamerGUI_APP_ABOUT = 57664,

            RoamerGUI_OM_VIEW_TILT = 43083,
            RoamerGUI_OM_VIEW_SECTION_BAR = 43105,
            RoamerGUI_OM_VIEW_PLAN_THUMBNAIL = 43162,
            RoamerGUI_OM_VIEW_XSECT_THUMBNAIL = 43163,
            RoamerGUI_OM_VP_ORG = 43038,
            RoamerGUI_OM_MESSAGE_BOARD = 43227,
            RoamerGUI_OM_ATTRIB_BAR = 43301,
            RoamerGUI_OM_VIEW_TREE = 43168,
            RoamerGUI_OM_FIND_BAR = 43232,
            RoamerGUI_OM_FIND_ITEM = 43290,

            RoamerGUI_FRAME_SPLIT_VERT = 43180,
            RoamerGUI_FRAME_SPLIT_HORIZ = 43179,
            RoamerGUI_WINDOW_SPLIT = 57653,

            RoamerGUI_OM_STATS_FRAME_AVG = 43094,
            RoamerGUI_OM_STATS_TIME_AVG = 43088,
            RoamerGUI_OM_STATS_RATE_AVG = 43092,
            RoamerGUI_OM_STATS_TIME_GRAPH = 43086,
            RoamerGUI_OM_STATS_RATE_GRAPH = 43087,
            RoamerGUI_OM_STATS_MEM_ALLOC_CALC = 43473,
            RoamerGUI_OM_STATS_MEM_ALLOC_GRAPH = 43474,
            RoamerGUI_OM_STATS_MEM_USAGE_CALC = 43475,
            RoamerGUI_OM_STATS_MEM_USAGE_GRAPH = 43476
        }

        /// <summary>
        /// No explicit values: Clash is 0, Timeliner 1 and Presenter_OBSOLETE 2, so inserting a
        /// member ahead of another shifts the integer of every later one.
        /// </summary>
        public enum RuleType
        {
            Clash,
            Timeliner,
            /// <summary>
            /// Keeping this member keeps the value 2 named; without it a stored 2 would match no
            /// member.
            /// </summary>
            Presenter_OBSOLETE,
        }


        // Fields
        private static bool s_closing = false;
        private static ITooltipCB s_tooltip_cb = null;
        private static long s_last_tooltip_time = 0;
        private static unsafe ATL.CString* s_last_string = null;
        /// <summary>
        /// Backing store for GlobalOptionsHookFunc, read and replaced only through that property.
        /// </summary>
        private static GlobalOptionsHook s_globalopts_hook = null;
    }
}
