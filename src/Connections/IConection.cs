/*
 * Contract for each transport: list devices, open one by its info, write bytes, close, and raise
 * received data.
 */
using System.Collections.Generic;
using PelneLio.DataTypes;

namespace PelneLio.Connections
{
    public interface IConection
    {
        List<ConnectionInfo> GetConnectionInfos();
        bool Open(ConnectionInfo info);
        void Write(byte[] message);
        bool Close(); 
        event DataIncome HasData;
    } 

   
}
