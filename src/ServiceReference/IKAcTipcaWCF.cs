/*
 * Declares the WCF service contract that KAcTipca calls through its channel, with one operation
 * per forwarding method. Each operation's Action and ReplyAction must match the service exactly
 * for messages to be dispatched. ConfigurationName is the contract name that endpoint
 * configuration refers to. SessionMode.Required makes every channel carry a session, so a rebuilt
 * channel starts a new one. Array data is typed object[] here, whereas the COM-facing methods take
 * object and cast.
 */
namespace KAcTipcaBD.ServiceReference {
    using System;
    
    
    /// <summary>
    /// Marked as generated code, so edits here are overwritten if the reference is regenerated.
    /// Signatures must stay in step with the service.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKAcTipcaWCF", SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IKAcTipcaWCF {
        
        /// <summary>
        /// ServiceKnownType(object[]) tells the serializer to expect object arrays wherever a
        /// parameter or result is typed object, as Delta and OwnerData are here.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKAcTipcaWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKAcTipcaWCF/AS_ApplyUpdatesResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        
        /// <summary>
        /// Params is ref object[] here, which is why AS_GetRecords wraps a single value into an
        /// array before calling.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKAcTipcaWCF/AS_GetRecords", ReplyAction="http://kactus/IKAcTipcaWCF/AS_GetRecordsResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        
        /// <summary>
        /// Data is object[], so AS_DataRequest turns DBNull into a one-element array before
        /// sending.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKAcTipcaWCF/AS_DataRequest", ReplyAction="http://kactus/IKAcTipcaWCF/AS_DataRequestResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKAcTipcaWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKAcTipcaWCF/AS_GetProviderNamesResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetProviderNames();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKAcTipcaWCF/AS_GetParams", ReplyAction="http://kactus/IKAcTipcaWCF/AS_GetParamsResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKAcTipcaWCF/AS_RowRequest", ReplyAction="http://kactus/IKAcTipcaWCF/AS_RowRequestResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        
        /// <summary>
        /// Params stays typed object here, unlike AS_GetRecords, so AS_Execute passes it through
        /// without wrapping.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKAcTipcaWCF/AS_Execute", ReplyAction="http://kactus/IKAcTipcaWCF/AS_ExecuteResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        
        /// <summary>
        /// Returns a status code. KAcTipca treats any nonzero value from a replayed login as
        /// failure and throws pStError.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKAcTipcaWCF/ProgramLogin", ReplyAction="http://kactus/IKAcTipcaWCF/ProgramLoginResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKAcTipcaWCF/Generic", ReplyAction="http://kactus/IKAcTipcaWCF/GenericResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        
        /// <summary>
        /// Like ActualizarSalidas below, this operation has no known-type attribute, since no
        /// parameter or result is typed object or object[].
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKAcTipcaWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKAcTipcaWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKAcTipcaWCF/ActualizarSalidas", ReplyAction="http://kactus/IKAcTipcaWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKAcTipcaWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKAcTipcaWCF/BuscarPathProgramaArregloResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKAcTipcaWCF/GenerarRMT", ReplyAction="http://kactus/IKAcTipcaWCF/GenerarRMTResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKAcTipcaWCF/AsignaEmpresa", ReplyAction="http://kactus/IKAcTipcaWCF/AsignaEmpresaResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);

        /// <summary>
        /// Same shape as ProgramLogin: a status code, an output array and error text. KAcTipca may
        /// send it a second time after a lost connection.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKAcTipcaWCF/EjecutarSQL", ReplyAction="http://kactus/IKAcTipcaWCF/EjecutarSQLResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
