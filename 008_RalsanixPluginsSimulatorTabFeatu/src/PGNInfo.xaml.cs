using Ralsanix.Common.SimuResource.J1939;

namespace Ralsanix.Plugins.SimulatorTabFeature
{
    /// <summary>
    /// Page of a transmit or receive PGN and its SPNs.
    /// </summary>
    public partial class PGNInfo
    {
        public PGNInfo(J1939 j1939, IPGN pgn)
        {
            InitializeComponent();
            Load(pgn, pgn.Clone(), pgn.Name, "MSG_PGN_SAVED");
        }

        public override bool SaveData()
        {
            if (!base.SaveData()) return false;
            ((IPGN)mItem).UpdateDisplayName();
            return true;
        }
    }
}
