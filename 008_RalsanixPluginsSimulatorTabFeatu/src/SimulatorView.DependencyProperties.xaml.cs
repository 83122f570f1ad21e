/*
 * Supplies the simulator view's shared routed commands, a tab index enum, and eight pairs of
 * dependency properties, each pairing a list of strings with a list of key gestures under the
 * prefixes Dt, Op, Fv content, Fv output, Uv, Tag, Sov and Siv. Five predicates compare a tab
 * header or a program name with the program name of the view model selected in the project tree.
 */
using Ralsanix.Common.Infrastructure;
using Ralsanix.Common.SimuResource;
using Ralsanix.PluginLoader;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ralsanix.Plugins.SimulatorTabFeature
{
    public partial class SimulatorView : BaseUserControl, ITabItemFeature
    {
        /// <summary>
        /// These fields are static, so every SimulatorView instance shares the same two command
        /// objects.
        /// </summary>
        public static RoutedCommand newProjectCommand = new RoutedCommand();
        public static RoutedCommand openProjectCommand = new RoutedCommand();
        /// <summary>
        /// SETUP and MAIN take the values 0 and 1, and Setup is a second name for 0, so turning the
        /// value 0 back into text may yield either name.
        /// </summary>
        enum Tabs
        {
            SETUP,
            MAIN,
            Setup = SETUP
        }
        /// <summary>
        /// Each default list is built once at registration. It is the value of every SimulatorView
        /// that does not set its own, so adding to it through one view changes what the others
        /// read.
        /// </summary>
        public static readonly DependencyProperty DtContentAssistSourceProperty =
            DependencyProperty.Register("DtContentAssistSource",
                typeof(List<string>),
                typeof(SimulatorView),
                new UIPropertyMetadata(new List<string>()));
        /// <summary>
        /// This is paired with the Dt source list above by prefix. Each later registration repeats
        /// this pattern, alternating a List&lt;string&gt; source with a List&lt;KeyGesture&gt;
        /// trigger list.
        /// </summary>
        public static readonly DependencyProperty DtContentAssistTriggersProperty =
            DependencyProperty.Register("DtContentAssistTriggers",
                typeof(List<KeyGesture>),
                typeof(SimulatorView),
                new UIPropertyMetadata(new List<KeyGesture>()));
        public static readonly DependencyProperty OpContentAssistSourceProperty =
            DependencyProperty.Register("OpContentAssistSource",
                typeof(List<string>),
                typeof(SimulatorView),
                new UIPropertyMetadata(new List<string>()));
        public static readonly DependencyProperty OpContentAssistTriggersProperty =
            DependencyProperty.Register("OpContentAssistTriggers",
                typeof(List<KeyGesture>),
                typeof(SimulatorView),
                new UIPropertyMetadata(new List<KeyGesture>()));
        public static readonly DependencyProperty FvContentAssistSourceProperty =
            DependencyProperty.Register("FvContentAssistSource",
                typeof(List<string>),
                typeof(SimulatorView),
                new UIPropertyMetadata(new List<string>()));
        public static readonly DependencyProperty FvContentAssistTriggersProperty =
            DependencyProperty.Register("FvContentAssistTriggers",
                typeof(List<KeyGesture>),
                typeof(SimulatorView),
                new UIPropertyMetadata(new List<KeyGesture>()));
        /// <summary>
        /// The Output name part keeps these names distinct from FvContentAssist. Register throws
        /// when a name is repeated for the same owner type, so every name here must stay unique.
        /// </summary>
        public static readonly DependencyProperty FvOutputAssistSourceProperty =
            DependencyProperty.Register("FvOutputAssistSource",
                typeof(List<string>),
                typeof(SimulatorView),
                new UIPropertyMetadata(new List<string>()));
        public static readonly DependencyProperty FvOutputAssistTriggersProperty =
            DependencyProperty.Register("FvOutputAssistTriggers",
                typeof(List<KeyGesture>),
                typeof(SimulatorView),
                new UIPropertyMetadata(new List<KeyGesture>()));
        public static readonly DependencyProperty UvContentAssistSourceProperty =
            DependencyProperty.Register("UvContentAssistSource",
                typeof(List<string>),
                typeof(SimulatorView),
                new UIPropertyMetadata(new List<string>()));
        public static readonly DependencyProperty UvContentAssistTriggersProperty =
            DependencyProperty.Register("UvContentAssistTriggers",
                typeof(List<KeyGesture>),
                typeof(SimulatorView),
                new UIPropertyMetadata(new List<KeyGesture>()));
        public static readonly DependencyProperty TagContentAssistSourceProperty =
            DependencyProperty.Register("TagContentAssistSource",
                typeof(List<string>),
                typeof(SimulatorView),
                new UIPropertyMetadata(new List<string>()));
        public static readonly DependencyProperty TagContentAssistTriggersProperty =
            DependencyProperty.Register("TagContentAssistTriggers",
                typeof(List<KeyGesture>),
                typeof(SimulatorView),
                new UIPropertyMetadata(new List<KeyGesture>()));

        /// <summary>
        /// A new pair needs both a source and a trigger registration, with names not yet used by
        /// SimulatorView.
        /// </summary>
        public static readonly DependencyProperty SovContentAssistSourceProperty =
            DependencyProperty.Register("SovContentAssistSource",
                typeof(List<string>),
                typeof(SimulatorView),
                new UIPropertyMetadata(new List<string>()));
        public static readonly DependencyProperty SovContentAssistTriggersProperty =
            DependencyProperty.Register("SovContentAssistTriggers",
                typeof(List<KeyGesture>),
                typeof(SimulatorView),
                new UIPropertyMetadata(new List<KeyGesture>()));
        public static readonly DependencyProperty SivContentAssistSourceProperty =
            DependencyProperty.Register("SivContentAssistSource",
                typeof(List<string>),
                typeof(SimulatorView),
                new UIPropertyMetadata(new List<string>()));
        public static readonly DependencyProperty SivContentAssistTriggersProperty =
            DependencyProperty.Register("SivContentAssistTriggers",
                typeof(List<KeyGesture>),
                typeof(SimulatorView),
                new UIPropertyMetadata(new List<KeyGesture>()));




        /// <summary>
        /// Matches a tab whose header equals the selected program's name. The header is compared
        /// with object Equals, so a string header matches by text.
        /// </summary>
        private bool FindTabGetVar(TabItem p)
        {
            // The tree's selected item must be a ProgramViewModel. Otherwise the as cast gives
            // null and reading ProgramName throws, as a null Header also does.
            return p.Header.Equals((this.treeProjectStruct.SelectedItem as ProgramViewModel).ProgramName);
        }

        /// <summary>
        /// This is the same test as FindTabGetVar, and the four tab predicates differ only in name.
        /// </summary>
        private bool FindTabUpdateVar(TabItem p)
        {
            return p.Header.Equals((this.treeProjectStruct.SelectedItem as ProgramViewModel).ProgramName);
        }

        private bool FindTabReadIDSVar(TabItem p)
        {
            return p.Header.Equals((this.treeProjectStruct.SelectedItem as ProgramViewModel).ProgramName);
        }

        private bool FindTabWriteIDSVar(TabItem p)
        {
            return p.Header.Equals((this.treeProjectStruct.SelectedItem as ProgramViewModel).ProgramName);
        }

        /// <summary>
        /// Matches a Program whose Name equals the selected program's name, with the same
        /// ProgramViewModel requirement. String Equals is ordinal and case-sensitive, so a name
        /// differing only in case does not match, and a null Name throws.
        /// </summary>
        private bool FindProgramAddEntry(Program p)
        {
            return p.Name.Equals((this.treeProjectStruct.SelectedItem as ProgramViewModel).ProgramName);
        }
    }
}
