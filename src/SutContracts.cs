/*
 * Declares the operations a client calls on the SUT service and the two data types that travel
 * with them. Each operation names its group through a GroupSelector. Setters return nothing. Each
 * getter returns whether a value was found and passes the value back through an out parameter.
 * Product values have separate string and numeric operations. GroupSelector and MinMaxAvgNou are
 * marked Serializable because the pipe channel carries the arguments with a BinaryFormatter, which
 * refuses types without that mark.
 */
using System;
using System.ServiceModel;

namespace JaldeMex.SutContracts
{
    /// <summary>
    /// The contract between SutBrick and the SUT service.
    /// </summary>
    [ServiceContract]
    public interface ISutService
    {
        [OperationContract]
        void SetApplicationValue(GroupSelector groupSelector, string applicationId, string valueName, double value);

        [OperationContract]
        void SetApplicationCharacteristic(GroupSelector groupSelector, string applicationId, string characteristicName, string value);

        /// <summary>
        /// The increment is passed in by the caller, so a client needs no read of the current
        /// counter before this call.
        /// </summary>
        [OperationContract]
        void IncreaseProductCounter(GroupSelector groupSelector, string valueName, double increment);

        [OperationContract]
        void UpdateProductMinMaxAvgValue(GroupSelector groupSelector, string valueName, double value);

        [OperationContract]
        void SetStringProductValue(GroupSelector groupSelector, string valueName, string value);

        [OperationContract]
        void SetNumericProductValue(GroupSelector groupSelector, string valueName, double value);

        /// <summary>
        /// A false return means nothing was found for that group and names, so callers check it
        /// before using the out value.
        /// </summary>
        [OperationContract]
        bool GetApplicationValue(GroupSelector groupSelector, string applicationId, string valueName, out double value);

        [OperationContract]
        bool GetApplicationCharacteristic(GroupSelector groupSelector, string applicationId, string characteristicName, out string value);

        [OperationContract]
        bool GetProductCounter(GroupSelector groupSelector, string valueName, out double value);

        [OperationContract]
        bool GetProductMinMaxAvgValue(GroupSelector groupSelector, string valueName, out MinMaxAvgNou minMaxAvg);

        [OperationContract]
        bool GetNumericProductValue(GroupSelector groupSelector, string valueName, out double value);

        [OperationContract]
        bool GetStringProductValue(GroupSelector groupSelector, string valueName, out string value);

        [OperationContract]
        bool Ping(int processId);
    }

    /// <summary>
    /// Names the group that a value belongs to; the service keeps each group's values apart.
    /// </summary>
    [Serializable]
    public class GroupSelector
    {
        public string Name;
    }

    /// <summary>
    /// Minimum, maximum and average of the values taken in, and their number (Nou).
    /// </summary>
    [Serializable]
    public class MinMaxAvgNou
    {
        public double Min;
        public double Max;
        public double Avg;
        /// <summary>
        /// A whole count, unlike the three double fields above.
        /// </summary>
        public int Nou;
    }
}
