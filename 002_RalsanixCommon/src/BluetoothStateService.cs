/*
 * Tracks whether the device's Bluetooth radio is on and reports changes through one shared
 * instance. Initialize chains two asynchronous calls, radio access and then radio enumeration,
 * through Completed callbacks. It subscribes to state changes and publishes the current state only
 * when access is allowed and a Bluetooth radio exists. Until then IsBluetoothEnabled keeps its
 * default of true, including when no Bluetooth radio is found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Devices.Radios;
using Windows.Foundation;

namespace Ralsanix.Common
{
    public class BluetoothStateService
    {
        private static BluetoothStateService _instance;

        private Radio _bluetoothRadio;

        public static BluetoothStateService Instance => _instance ?? (_instance = new BluetoothStateService());

        public bool IsBluetoothEnabled { get; private set; } = true;

        public event EventHandler<bool> BluetoothStateChanged;

        public void Initialize()
        {
            Radio.RequestAccessAsync().Completed = (accessOperation, accessStatus) =>
            {
                if (accessStatus != AsyncStatus.Completed)
                    return;

                if (accessOperation.GetResults() != RadioAccessStatus.Allowed)
                    return;

                Radio.GetRadiosAsync().Completed = OnRadiosRetrieved;
            };
        }

        private void OnRadiosRetrieved(IAsyncOperation<IReadOnlyList<Radio>> radioOperation, AsyncStatus radioStatus)
        {
            if (radioStatus != AsyncStatus.Completed)
                return;

            var radios = radioOperation.GetResults();
            _bluetoothRadio = radios.FirstOrDefault(r => r.Kind == RadioKind.Bluetooth);
            if (_bluetoothRadio != null)
            {
                _bluetoothRadio.StateChanged += OnBluetoothStateChanged;
                UpdateBluetoothState(_bluetoothRadio.State);
            }
        }

        private void OnBluetoothStateChanged(Radio sender, object args)
        {
            UpdateBluetoothState(sender.State);
        }

        private void UpdateBluetoothState(RadioState state)
        {
            // Any radio state other than On counts as disabled.
            IsBluetoothEnabled = (state == RadioState.On);
            // Raised on every state report, including the first one from OnRadiosRetrieved, even
            // when the value has not changed.
            BluetoothStateChanged?.Invoke(this, IsBluetoothEnabled);
        }
    }
}
