/*
 * Lists that hold a device's transmit PDOs, receive PDOs and SRDOs in their Items collection.
 * Clone builds a new list with the same name and parent and adds a clone of each item in order.
 * Item positions, which the items use to pick their dictionary indices, therefore carry over.
 * SRDOs also checks a candidate SRDO against the identifiers already in use.
 */
using Ralsanix.Common.Infrastructure;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Ralsanix.Common.SimuResource.CANOpen
{
    public class TransmitPDOs : PDOs
    {
        #region Constructor

        public TransmitPDOs( string name, ICANOpenFeatureItem parent)
        {
            Name = name;
            Parent = parent;
            Items = new ObservableCollection<CO_DataObject>();
        }

        #endregion

        #region Methods

        public override T Clone<T>()
        {
            var clone = new TransmitPDOs( Name, Parent );
            // The loop casts every item to PDO, so Items may hold only PDO objects.
            foreach( PDO pdo in Items )
            {                
                clone.Items.Add( pdo.Clone<PDO>( ) );
            }
            return clone as T;
        }

        #endregion

    }

    public class ReceivePDOs : PDOs
    {
        #region Constructor

        public ReceivePDOs( string name, ICANOpenFeatureItem parent)
        {
            Name = name;
            Parent = parent;
            Items = new ObservableCollection<CO_DataObject>();
        }

        #endregion

        #region Methods

        public override T Clone<T>()
        {
            var clone = new ReceivePDOs( Name, Parent );
            foreach( PDO pdo in Items )
            {
                clone.Items.Add( pdo.Clone<PDO>( ) );
            }
            return clone as T;
        }

        #endregion

    }

    public class SRDOs : DataObjects
    {
        #region Constructor

        public SRDOs( string name, ICANOpenFeatureItem parent)
        {
            Name = name;
            Parent = parent;
            Items = new ObservableCollection<CO_DataObject>();
        }
        #endregion

        #region Methods

        public override T Clone<T>( )
        {
            var clone = new SRDOs( Name, Parent );
            // The loop casts every item to SRDO, so Items may hold only SRDO objects.
            foreach( SRDO srdo in Items )
            {
                clone.Items.Add( srdo.Clone<SRDO>( ) );
            }
            return clone as T;
        }

        /// <summary>
        /// Collects both identifiers of every listed SRDO. It rejects the candidate if either of
        /// its identifiers is already taken or the two are equal, returning the localized error
        /// text; otherwise it returns an empty string.
        /// </summary>
        public override string ValidateDataObject( CO_DataObject dataObject )
        {
            List<SRDO> cast = Items.Cast<SRDO>( ).ToList( );
            HashSet<string> canIDList = new HashSet<string>( );
            foreach( SRDO s in cast)
            {
                canIDList.Add( s.CANID );
                canIDList.Add( s.CANID2 );
            }

            SRDO newPdo = dataObject as SRDO;
            // The comparison is by exact text, so "0x181" and "0x0181" count as different; an SRDO
            // already in Items matches its own identifiers.
            if( canIDList.Contains(newPdo.CANID) || canIDList.Contains(newPdo.CANID2) || (string.Equals(newPdo.CANID, newPdo.CANID2)))
                return GeneralMethods.mResourceManager.GetString( "ERROR_CANID_EXIST" );

            return string.Empty;
        }


        #endregion
    }
}
