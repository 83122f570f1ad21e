using System;
using System.Reflection;
using System.Resources;
using System.Windows;
using Ralsanix.Common.Infrastructure;
using Ralsanix.Common.SimuResource.J1939;
using Ralsanix.PluginLoader;
using MessageBoxImage = Ralsanix.Common.Infrastructure.MessageBoxImage;

namespace Ralsanix.Plugins.SimulatorTabFeature
{
    /// <summary>
    /// Creates a PGN in a transmit or receive list, or copies a PGN into its own list.
    /// </summary>
    public partial class PGNWindow : Window
    {
        private readonly ResourceManager mResourceManager;
        private readonly J1939 mJ1939;
        private readonly object mContext;

        public uint Number { get; set; }
        public string PGNName { get; set; }
        /// <summary>
        /// 255 is the preset destination; a copied transmit PGN replaces it with its own.
        /// </summary>
        public byte DestinationAddress { get; set; } = 255;
        public byte SourceAddress { get; set; }
        public bool IsTransmit { get; }

        public PGNWindow(J1939 j1939, object context)
        {
            InitializeComponent();
            mResourceManager = new ResourceManager("Ralsanix.Plugins.SimulatorTabFeature.Resources.SimulatorResource", Assembly.GetExecutingAssembly());
            mJ1939 = j1939;
            mContext = context;
            // Both the list and a PGN in it choose the transmit path; anything else is handled as
            // receive.
            IsTransmit = context is TransmitPGNs || context is TransmitPGN;

            if (context is IPGN pgn)
            {
                Number = pgn.NumberDecimal;
                PGNName = pgn.Name;
                SourceAddress = pgn.SourceAddress;
                if (pgn is TransmitPGN tPgn) DestinationAddress = tPgn.DestinationAddress;
            }

            Title = mJ1939.GetWindowName(mResourceManager.GetString(context is IPGN ? "TITLE_COPY_PGN" : "TITLE_CREATE_PGN"), IsTransmit);
            DataContext = this;
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The hex form is derived from the decimal number here, so both stored forms
                // agree.
                UIntExtension.ToHexString(Number, out string hex, true);
                string errMsg;

                if (mContext is TransmitPGNs || mContext is TransmitPGN)
                {
                    // A copied PGN goes into the list of its source.
                    var parent = mContext as TransmitPGNs ?? ((TransmitPGN)mContext).Parent;
                    var pgn = mContext is TransmitPGN source ? (TransmitPGN)mJ1939.ClonePGN(source) : mJ1939.CreateTransmitPGN(PGNName, parent);
                    pgn.Parent = parent;
                    pgn.Name = PGNName;
                    pgn.NumberDecimal = Number;
                    pgn.NumberHex = hex;
                    pgn.DestinationAddress = DestinationAddress;
                    pgn.SourceAddress = SourceAddress;
                    errMsg = parent.AddPGN(pgn);
                }
                else
                {
                    var parent = mContext as ReceivePGNs ?? ((ReceivePGN)mContext).Parent;
                    var pgn = mContext is ReceivePGN source ? (ReceivePGN)mJ1939.ClonePGN(source) : mJ1939.CreateReceivePGN(PGNName, parent);
                    pgn.Parent = parent;
                    pgn.Name = PGNName;
                    pgn.NumberDecimal = Number;
                    pgn.NumberHex = hex;
                    // Receive PGNs take no destination address.
                    pgn.SourceAddress = SourceAddress;
                    errMsg = parent.AddPGN(pgn);
                }

                // A non-empty message means the list refused the PGN; the window stays open for
                // correction.
                if (!string.IsNullOrEmpty(errMsg))
                {
                    RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), errMsg, MessageBoxButton.OK, MessageBoxImage.Error, this);
                    return;
                }

                Close();
            }
            catch (Exception ex)
            {
                mJ1939.mSimulatorPlugin.Result(EnumLogLevel.Error, mResourceManager.GetString("ERROR_SAVE_PGN_DATA"), null, true);
                mJ1939.mSimulatorPlugin.Result(EnumLogLevel.Error, string.Empty, ex);
            }
        }
    }
}
