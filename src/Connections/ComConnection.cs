/*
 * Implements the connection contract for the COM type by refusing every operation: each method,
 * including the extra Read, throws NotSupportedException. HasData only stores subscribed handlers
 * and is never raised, so a ComConnection from ConnectionBuilder sends and receives nothing.
 */
using System;
using System.Collections.Generic;
using PelneLio.DataTypes;

namespace PelneLio.Connections
{
    class ComConnection: IConection
    {
        #region IConection Members

        public List<ConnectionInfo> GetConnectionInfos()
        {
            throw new NotSupportedException();
        }

        public bool Open(DataTypes.ConnectionInfo info)
        {
            throw new NotSupportedException();
        }



        public void Write(byte[] message)
        {
            throw new NotSupportedException();
        }

        public bool Close()
        {
            throw new NotSupportedException();
        }

        private event DataIncome HasDataEvent;
        public event DataIncome HasData
        {
            add { HasDataEvent += value; }
            remove { HasDataEvent -= value; }
        }

        #endregion

        public byte[] Read()
        {
            throw new NotSupportedException();
        }
    }
}
