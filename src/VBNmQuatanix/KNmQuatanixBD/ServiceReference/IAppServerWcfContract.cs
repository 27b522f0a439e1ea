using System;
using System.CodeDom.Compiler;
using System.ServiceModel;

namespace KNmQuatanixBD.ServiceReference
{
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace = "http://kactus", ConfigurationName = "ServiceReference.IKNmQuatanixWCF", SessionMode = SessionMode.Required)]
    public interface IAppServerWcfContract
    {
        [OperationContract(Action = "http://kactus/IKNmQuatanixWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKNmQuatanixWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmQuatanixWCF/AS_GetRecords", ReplyAction = "http://kactus/IKNmQuatanixWCF/AS_GetRecordsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmQuatanixWCF/AS_DataRequest", ReplyAction = "http://kactus/IKNmQuatanixWCF/AS_DataRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);

        [OperationContract(Action = "http://kactus/IKNmQuatanixWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKNmQuatanixWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();

        [OperationContract(Action = "http://kactus/IKNmQuatanixWCF/AS_GetParams", ReplyAction = "http://kactus/IKNmQuatanixWCF/AS_GetParamsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmQuatanixWCF/AS_RowRequest", ReplyAction = "http://kactus/IKNmQuatanixWCF/AS_RowRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmQuatanixWCF/AS_Execute", ReplyAction = "http://kactus/IKNmQuatanixWCF/AS_ExecuteResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmQuatanixWCF/ProgramLogin", ReplyAction = "http://kactus/IKNmQuatanixWCF/ProgramLoginResponse")]
        [ServiceKnownType(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [OperationContract(Action = "http://kactus/IKNmQuatanixWCF/Generic", ReplyAction = "http://kactus/IKNmQuatanixWCF/GenericResponse")]
        [ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKNmQuatanixWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKNmQuatanixWCF/BuscarFechaServidorResponse")]
        DateTime BuscarFechaServidor();

        [OperationContract(Action = "http://kactus/IKNmQuatanixWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKNmQuatanixWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);

        [OperationContract(Action = "http://kactus/IKNmQuatanixWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKNmQuatanixWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKNmQuatanixWCF/GenerarRMT", ReplyAction = "http://kactus/IKNmQuatanixWCF/GenerarRMTResponse")]
        [ServiceKnownType(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKNmQuatanixWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKNmQuatanixWCF/AsignaEmpresaResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKNmQuatanixWCF/EjecutarSQL", ReplyAction = "http://kactus/IKNmQuatanixWCF/EjecutarSQLResponse")]
        [ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [OperationContract(Action = "http://kactus/IKNmQuatanixWCF/Procesar", ReplyAction = "http://kactus/IKNmQuatanixWCF/ProcesarResponse")]
        [ServiceKnownType(typeof(object[]))]
        int Procesar(object[] pDataIn, out object[] pDataOut, out string pStError);
    }
}
