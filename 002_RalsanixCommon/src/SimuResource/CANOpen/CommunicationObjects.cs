/*
 * Groups the five communication services of a device and keeps them in Services, which the
 * initialization and closing handlers walk. Each service setter ignores a repeated assignment of
 * the same object, stores the new one, appends it to Services and raises a change notification.
 * Services is therefore built from setter calls and must exist before the first one; the
 * constructor creates it. Services itself is left out of JSON.
 */
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using Ralsanix.Common.Infrastructure;

namespace Ralsanix.Common.SimuResource.CANOpen
{
    /// <summary>
    /// Device communication objects
    /// </summary>
    public class CommunicationObjects : CANOpenFeatureItem
    {
        #region Member Vars
        /// <summary>
        /// Filled only through the five service setters; replacing a service appends the new
        /// instance and leaves the earlier one in the collection.
        /// </summary>
        private ObservableCollection<CommunicationObject> mServices;
        private NMTStartupOptions mNMTStartupOptions;
        private SYNC mSYNC;
        private Heartbeat mHeartBeat;
        private Emergency mEmergency;
        private Timestamp mTimestamp;                
        #endregion

        #region Properties

        /// <summary>
        /// Collection of objects
        /// </summary>
        [JsonIgnore]
        public ObservableCollection<CommunicationObject> Services
        {
            get
            {
                return mServices;
            }
            // Assigning a new collection drops all earlier entries, and later service setters add
            // to the new one.
            set
            {
                mServices = value;
            }
        }

        /// <summary>
        /// NMT Startup
        /// </summary>
        public NMTStartupOptions NMTStartupOptions
        {
            get
            {
                return mNMTStartupOptions;
            }
            set
            {
                // The reference comparison keeps the current object from being appended again when
                // it is assigned a second time.
                if( value == mNMTStartupOptions ) {
                    return;
                }

                mNMTStartupOptions = value;
                Services.Add( value );
                NotifyPropertyChange( nameof( NMTStartupOptions ) );
            }
        }

        /// <summary>
        /// SYNC
        /// </summary>
        public SYNC SYNC
        {
            get
            {
                return mSYNC;
            }
            set
            {
                if( value == mSYNC ) {
                    return;
                }

                mSYNC = value;
                Services.Add( value );
                NotifyPropertyChange( nameof( SYNC ) );
            }
        }

        /// <summary>
        /// HeartBeat
        /// </summary>
        public Heartbeat HeartBeat
        {
            get
            {
                return mHeartBeat;
            }
            set
            {
                if( value == mHeartBeat ) {
                    return;
                }

                mHeartBeat = value;
                Services.Add( value );
                NotifyPropertyChange( nameof( HeartBeat ) );
            }
        }

        /// <summary>
        /// Emergency
        /// </summary>
        public Emergency Emergency
        {
            get
            {
                return mEmergency;
            }
            set
            {
                if( value == mEmergency ) {
                    return;
                }

                mEmergency = value;
                Services.Add( value );
                NotifyPropertyChange( nameof( Emergency ) );
            }
        }

        /// <summary>
        /// TimeStamp
        /// </summary>
        public Timestamp Timestamp
        {
            get
            {
                return mTimestamp;
            }
            set
            {
                if( value == mTimestamp ) {
                    return;
                }

                mTimestamp = value;
                Services.Add( value );
                NotifyPropertyChange( nameof( Timestamp ) );
            }
        }

        #endregion

        #region Constructor

        public CommunicationObjects( string name, ICANOpenFeatureItem parent )
        {
            Name = name;
            Parent = parent;
            Services = new ObservableCollection<CommunicationObject>();
        }

        #endregion

        #region Methods

        /// <summary>
        /// The initializer runs each setter on the new object after its constructor has created
        /// Services, so the clone's Services receives the five clones in this order. Every service
        /// must be non-null here.
        /// </summary>
        public override T Clone<T>()
        {
            return new CommunicationObjects( Name, Parent ) {
                NMTStartupOptions = NMTStartupOptions.Clone<NMTStartupOptions>( ),
                SYNC = SYNC.Clone<SYNC>( ),
                HeartBeat = HeartBeat.Clone<Heartbeat>( ),
                Emergency = Emergency.Clone<Emergency>( ),
                Timestamp = Timestamp.Clone<Timestamp>( )
            } as T;
        }
        /// <summary>
        /// Reparents every service to this instance first, so lookups through Parent reach this
        /// object. It then subscribes the given handler to ShowPage and lets each service
        /// initialize itself.
        /// </summary>
        public override void OnFeatureInitialization( DataUI showPageHandler = null )
        {
            foreach (CommunicationObject co in Services ){
                co.Parent = this;
                co.ShowPage += showPageHandler;
                co.OnFeatureInitialization( showPageHandler );
            }

        }

        /// <summary>
        /// Reverses initialization by unsubscribing the handler and letting each service close;
        /// passing the handler used at initialization removes those subscriptions.
        /// </summary>
        public override void OnFeatureClosing( DataUI showPageHandler = null )
        {
            foreach (CommunicationObject co in Services){
                co.ShowPage -= showPageHandler;
                co.OnFeatureClosing(showPageHandler);
            }

        }

        #endregion


    }
}
