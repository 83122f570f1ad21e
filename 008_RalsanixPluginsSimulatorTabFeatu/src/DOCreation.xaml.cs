using System;
using System.Reflection;
using System.Resources;
using System.Windows;
using Ralsanix.Common.Infrastructure;
using Ralsanix.Common.SimuResource.CANOpen;
using Ralsanix.PluginLoader;
using MessageBoxImage = Ralsanix.Common.Infrastructure.MessageBoxImage;

namespace Ralsanix.Plugins.SimulatorTabFeature
{
    /// <summary>
    /// Creates a PDO or SRDO in a data object list, or copies a data object into its own list.
    /// </summary>
    public partial class DOCreation : Window
    {
        private readonly ResourceManager mResourceManager;
        private readonly CANOpen mCANOpen;
        private readonly ICANOpenFeatureItem mContext;

        public uint Number { get; set; } = 1;
        public string DOName { get; set; }

        public DOCreation(CANOpen canOpen, ICANOpenFeatureItem context)
        {
            InitializeComponent();
            mResourceManager = new ResourceManager("Ralsanix.Plugins.SimulatorTabFeature.Resources.SimulatorResource", Assembly.GetExecutingAssembly());
            mCANOpen = canOpen;
            mContext = context;

            // The context is either the list itself or a data object in it, whose Parent must then
            // be a DataObjects, or the cast throws.
            var dataObjects = context as DataObjects ?? (DataObjects)context.Parent;
            // Proposes the number after the last one, e.g. a list of 3 data objects gives 4.
            Number = (uint)dataObjects.Items.Count + 1;
            DOName = context is CO_DataObject source ? source.Name : null;
            Title = mResourceManager.GetString((context is CO_DataObject ? "TITLE_COPY_" : "TITLE_CREATE_") + (dataObjects is SRDOs ? "SRDO" : "PDO"));
            DataContext = this;
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dataObjects = mContext as DataObjects ?? (DataObjects)mContext.Parent;
                CO_DataObject dataObject;

                // Copy and create share the steps below; only the copy path subscribes ShowPage
                // here.
                if (mContext is CO_DataObject source)
                {
                    dataObject = source.Clone<CO_DataObject>();
                    dataObject.ShowPage += mCANOpen.ShowPage;
                }
                else if (dataObjects is SRDOs)
                {
                    dataObject = mCANOpen.CreateSRDO(DOName, dataObjects);
                }
                else
                {
                    dataObject = mCANOpen.CreatePDO(dataObjects is TransmitPDOs, DOName, dataObjects);
                }

                dataObject.Parent = dataObjects;
                // A null name keeps the name the clone or factory gave.
                dataObject.Name = DOName ?? dataObject.Name;
                dataObject.Number = Number;
                // The CAN ID is derived from the list and the chosen number, so it must follow the
                // Number assignment.
                dataObject.CANID = mCANOpen.GetBaseDOCANId(dataObjects, Number);

                var errMsg = dataObjects.AddDataObject(dataObject);
                // A non-empty message means the list refused the object; the window stays open for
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
                // A failure is logged as a user message and then as the exception; the window
                // stays open.
                mCANOpen.mSimulatorPlugin.Result(EnumLogLevel.Error, mResourceManager.GetString(mContext is CO_DataObject ? "ERROR_COPY_DO_WINDOW" : "ERROR_CREATE_DO_WINDOW"), null, true);
                mCANOpen.mSimulatorPlugin.Result(EnumLogLevel.Error, string.Empty, ex);
            }
        }
    }
}
