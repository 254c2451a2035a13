namespace AutoOCRCSCL.ServiceReference1 {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ServiceReference1.IAutoOCRService2")]
    public interface IAutoOCRService2 {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAutoOCRService2/UploadJob", ReplyAction="http://tempuri.org/IAutoOCRService2/UploadJobResponse")]
        AutoOCRCSCL.ServiceReference1.JobResult UploadJob(string ext, byte[] data);

        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IAutoOCRService2/UploadJob", ReplyAction="http://tempuri.org/IAutoOCRService2/UploadJobResponse")]
        System.IAsyncResult BeginUploadJob(string ext, byte[] data, System.AsyncCallback callback, object asyncState);
        
        AutoOCRCSCL.ServiceReference1.JobResult EndUploadJob(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAutoOCRService2/Auth", ReplyAction="http://tempuri.org/IAutoOCRService2/AuthResponse")]
        string Auth(string userName, string password);

        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IAutoOCRService2/Auth", ReplyAction="http://tempuri.org/IAutoOCRService2/AuthResponse")]
        System.IAsyncResult BeginAuth(string userName, string password, System.AsyncCallback callback, object asyncState);

        string EndAuth(System.IAsyncResult result);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAutoOCRService2/UploadJobEx", ReplyAction="http://tempuri.org/IAutoOCRService2/UploadJobExResponse")]
        AutoOCRCSCL.ServiceReference1.JobResult UploadJobEx(string ext, string settingsName, int maxPage, byte[] data);

        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IAutoOCRService2/UploadJobEx", ReplyAction="http://tempuri.org/IAutoOCRService2/UploadJobExResponse")]
        System.IAsyncResult BeginUploadJobEx(string ext, string settingsName, int maxPage, byte[] data, System.AsyncCallback callback, object asyncState);
        
        AutoOCRCSCL.ServiceReference1.JobResult EndUploadJobEx(System.IAsyncResult result);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAutoOCRService2/UploadJobEx2", ReplyAction="http://tempuri.org/IAutoOCRService2/UploadJobEx2Response")]
        AutoOCRCSCL.ServiceReference1.JobResult UploadJobEx2(string ext, string settingsName, int maxPage, string outExts, byte[] data);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IAutoOCRService2/UploadJobEx2", ReplyAction="http://tempuri.org/IAutoOCRService2/UploadJobEx2Response")]
        System.IAsyncResult BeginUploadJobEx2(string ext, string settingsName, int maxPage, string outExts, byte[] data, System.AsyncCallback callback, object asyncState);
        
        AutoOCRCSCL.ServiceReference1.JobResult EndUploadJobEx2(System.IAsyncResult result);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAutoOCRService2/UploadJobEx3", ReplyAction="http://tempuri.org/IAutoOCRService2/UploadJobEx3Response")]
        AutoOCRCSCL.ServiceReference1.JobResult UploadJobEx3(string ext, string settingsName, int maxPage, string outExts, string label, byte[] data);

        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IAutoOCRService2/UploadJobEx3", ReplyAction="http://tempuri.org/IAutoOCRService2/UploadJobEx3Response")]
        System.IAsyncResult BeginUploadJobEx3(string ext, string settingsName, int maxPage, string outExts, string label, byte[] data, System.AsyncCallback callback, object asyncState);

        AutoOCRCSCL.ServiceReference1.JobResult EndUploadJobEx3(System.IAsyncResult result);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAutoOCRService2/GetNrOfPages", ReplyAction="http://tempuri.org/IAutoOCRService2/GetNrOfPagesResponse")]
        int GetNrOfPages(string jobID);

        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IAutoOCRService2/GetNrOfPages", ReplyAction="http://tempuri.org/IAutoOCRService2/GetNrOfPagesResponse")]
        System.IAsyncResult BeginGetNrOfPages(string jobID, System.AsyncCallback callback, object asyncState);

        int EndGetNrOfPages(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAutoOCRService2/GetStatus", ReplyAction="http://tempuri.org/IAutoOCRService2/GetStatusResponse")]
        int GetStatus(string jobID);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IAutoOCRService2/GetStatus", ReplyAction="http://tempuri.org/IAutoOCRService2/GetStatusResponse")]
        System.IAsyncResult BeginGetStatus(string jobID, System.AsyncCallback callback, object asyncState);
        
        int EndGetStatus(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAutoOCRService2/GetJob", ReplyAction="http://tempuri.org/IAutoOCRService2/GetJobResponse")]
        AutoOCRCSCL.ServiceReference1.JobResult GetJob(string jobID);

        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IAutoOCRService2/GetJob", ReplyAction="http://tempuri.org/IAutoOCRService2/GetJobResponse")]
        System.IAsyncResult BeginGetJob(string jobID, System.AsyncCallback callback, object asyncState);
        
        AutoOCRCSCL.ServiceReference1.JobResult EndGetJob(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAutoOCRService2/GetOwnJobs", ReplyAction="http://tempuri.org/IAutoOCRService2/GetOwnJobsResponse")]
        AutoOCRCSCL.ServiceReference1.JobResult[] GetOwnJobs(int status);

        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IAutoOCRService2/GetOwnJobs", ReplyAction="http://tempuri.org/IAutoOCRService2/GetOwnJobsResponse")]
        System.IAsyncResult BeginGetOwnJobs(int status, System.AsyncCallback callback, object asyncState);
        
        AutoOCRCSCL.ServiceReference1.JobResult[] EndGetOwnJobs(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAutoOCRService2/GetAllJobs", ReplyAction="http://tempuri.org/IAutoOCRService2/GetAllJobsResponse")]
        AutoOCRCSCL.ServiceReference1.JobResult[] GetAllJobs(int status);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IAutoOCRService2/GetAllJobs", ReplyAction="http://tempuri.org/IAutoOCRService2/GetAllJobsResponse")]
        System.IAsyncResult BeginGetAllJobs(int status, System.AsyncCallback callback, object asyncState);
        
        AutoOCRCSCL.ServiceReference1.JobResult[] EndGetAllJobs(System.IAsyncResult result);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAutoOCRService2/GetResultCount", ReplyAction="http://tempuri.org/IAutoOCRService2/GetResultCountResponse")]
        int GetResultCount(string jobID);

        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IAutoOCRService2/GetResultCount", ReplyAction="http://tempuri.org/IAutoOCRService2/GetResultCountResponse")]
        System.IAsyncResult BeginGetResultCount(string jobID, System.AsyncCallback callback, object asyncState);
        
        int EndGetResultCount(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAutoOCRService2/GetResultExt", ReplyAction="http://tempuri.org/IAutoOCRService2/GetResultExtResponse")]
        string GetResultExt(string jobID, int index);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IAutoOCRService2/GetResultExt", ReplyAction="http://tempuri.org/IAutoOCRService2/GetResultExtResponse")]
        System.IAsyncResult BeginGetResultExt(string jobID, int index, System.AsyncCallback callback, object asyncState);
        
        string EndGetResultExt(System.IAsyncResult result);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAutoOCRService2/GetResultMimeType", ReplyAction="http://tempuri.org/IAutoOCRService2/GetResultMimeTypeResponse")]
        string GetResultMimeType(string jobID, int index);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IAutoOCRService2/GetResultMimeType", ReplyAction="http://tempuri.org/IAutoOCRService2/GetResultMimeTypeResponse")]
        System.IAsyncResult BeginGetResultMimeType(string jobID, int index, System.AsyncCallback callback, object asyncState);
        
        string EndGetResultMimeType(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAutoOCRService2/DownloadResult", ReplyAction="http://tempuri.org/IAutoOCRService2/DownloadResultResponse")]
        byte[] DownloadResult(string jobID, int index, bool removeFile);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IAutoOCRService2/DownloadResult", ReplyAction="http://tempuri.org/IAutoOCRService2/DownloadResultResponse")]
        System.IAsyncResult BeginDownloadResult(string jobID, int index, bool removeFile, System.AsyncCallback callback, object asyncState);
        
        byte[] EndDownloadResult(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAutoOCRService2/RemoveJob", ReplyAction="http://tempuri.org/IAutoOCRService2/RemoveJobResponse")]
        void RemoveJob(string jobID);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IAutoOCRService2/RemoveJob", ReplyAction="http://tempuri.org/IAutoOCRService2/RemoveJobResponse")]
        System.IAsyncResult BeginRemoveJob(string jobID, System.AsyncCallback callback, object asyncState);
        
        void EndRemoveJob(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAutoOCRService2/GetSettingsCollection", ReplyAction="http://tempuri.org/IAutoOCRService2/GetSettingsCollectionResponse")]
        AutoOCRCSCL.ServiceReference1.EngineSettings[] GetSettingsCollection();

        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IAutoOCRService2/GetSettingsCollection", ReplyAction="http://tempuri.org/IAutoOCRService2/GetSettingsCollectionResponse")]
        System.IAsyncResult BeginGetSettingsCollection(System.AsyncCallback callback, object asyncState);
        
        AutoOCRCSCL.ServiceReference1.EngineSettings[] EndGetSettingsCollection(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAutoOCRService2/GetAvailablePages", ReplyAction="http://tempuri.org/IAutoOCRService2/GetAvailablePagesResponse")]
        int GetAvailablePages();
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IAutoOCRService2/GetAvailablePages", ReplyAction="http://tempuri.org/IAutoOCRService2/GetAvailablePagesResponse")]
        System.IAsyncResult BeginGetAvailablePages(System.AsyncCallback callback, object asyncState);
        
        int EndGetAvailablePages(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAutoOCRService2/GetNrOfPagesInQueue", ReplyAction="http://tempuri.org/IAutoOCRService2/GetNrOfPagesInQueueResponse")]
        int GetNrOfPagesInQueue();
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IAutoOCRService2/GetNrOfPagesInQueue", ReplyAction="http://tempuri.org/IAutoOCRService2/GetNrOfPagesInQueueResponse")]
        System.IAsyncResult BeginGetNrOfPagesInQueue(System.AsyncCallback callback, object asyncState);
        
        int EndGetNrOfPagesInQueue(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAutoOCRService2/GetNrOfDocumentsInQueue", ReplyAction="http://tempuri.org/IAutoOCRService2/GetNrOfDocumentsInQueueResponse")]
        int GetNrOfDocumentsInQueue();
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IAutoOCRService2/GetNrOfDocumentsInQueue", ReplyAction="http://tempuri.org/IAutoOCRService2/GetNrOfDocumentsInQueueResponse")]
        System.IAsyncResult BeginGetNrOfDocumentsInQueue(System.AsyncCallback callback, object asyncState);
        
        int EndGetNrOfDocumentsInQueue(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAutoOCRService2/GetAvgSecPerPage", ReplyAction="http://tempuri.org/IAutoOCRService2/GetAvgSecPerPageResponse")]
        int GetAvgSecPerPage();
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IAutoOCRService2/GetAvgSecPerPage", ReplyAction="http://tempuri.org/IAutoOCRService2/GetAvgSecPerPageResponse")]
        System.IAsyncResult BeginGetAvgSecPerPage(System.AsyncCallback callback, object asyncState);
        
        int EndGetAvgSecPerPage(System.IAsyncResult result);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAutoOCRService2/CancelJob", ReplyAction="http://tempuri.org/IAutoOCRService2/CancelJobResponse")]
        string CancelJob(string jobID);

        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IAutoOCRService2/CancelJob", ReplyAction="http://tempuri.org/IAutoOCRService2/CancelJobResponse")]
        System.IAsyncResult BeginCancelJob(string jobID, System.AsyncCallback callback, object asyncState);
        
        string EndCancelJob(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAutoOCRService2/GetServerVersion", ReplyAction="http://tempuri.org/IAutoOCRService2/GetServerVersionResponse")]
        string GetServerVersion();

        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IAutoOCRService2/GetServerVersion", ReplyAction="http://tempuri.org/IAutoOCRService2/GetServerVersionResponse")]
        System.IAsyncResult BeginGetServerVersion(System.AsyncCallback callback, object asyncState);
        
        string EndGetServerVersion(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAutoOCRService2/GetServerHash", ReplyAction="http://tempuri.org/IAutoOCRService2/GetServerHashResponse")]
        int GetServerHash();
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IAutoOCRService2/GetServerHash", ReplyAction="http://tempuri.org/IAutoOCRService2/GetServerHashResponse")]
        System.IAsyncResult BeginGetServerHash(System.AsyncCallback callback, object asyncState);
        
        int EndGetServerHash(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAutoOCRService2/DeleteAllJobs", ReplyAction="http://tempuri.org/IAutoOCRService2/DeleteAllJobsResponse")]
        int DeleteAllJobs();
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IAutoOCRService2/DeleteAllJobs", ReplyAction="http://tempuri.org/IAutoOCRService2/DeleteAllJobsResponse")]
        System.IAsyncResult BeginDeleteAllJobs(System.AsyncCallback callback, object asyncState);
        
        int EndDeleteAllJobs(System.IAsyncResult result);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAutoOCRService2/EnumJobs", ReplyAction="http://tempuri.org/IAutoOCRService2/EnumJobsResponse")]
        AutoOCRCSCL.ServiceReference1.JobEnum EnumJobs(AutoOCRCSCL.ServiceReference1.JobEnumFilter filter);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IAutoOCRService2/EnumJobs", ReplyAction="http://tempuri.org/IAutoOCRService2/EnumJobsResponse")]
        System.IAsyncResult BeginEnumJobs(AutoOCRCSCL.ServiceReference1.JobEnumFilter filter, System.AsyncCallback callback, object asyncState);
        
        AutoOCRCSCL.ServiceReference1.JobEnum EndEnumJobs(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAutoOCRService2/EnumJobsGetPage", ReplyAction="http://tempuri.org/IAutoOCRService2/EnumJobsGetPageResponse")]
        AutoOCRCSCL.ServiceReference1.JobResult[] EnumJobsGetPage(int enumID, int pageIndex);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IAutoOCRService2/EnumJobsGetPage", ReplyAction="http://tempuri.org/IAutoOCRService2/EnumJobsGetPageResponse")]
        System.IAsyncResult BeginEnumJobsGetPage(int enumID, int pageIndex, System.AsyncCallback callback, object asyncState);
        
        AutoOCRCSCL.ServiceReference1.JobResult[] EndEnumJobsGetPage(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAutoOCRService2/DeleteJobs", ReplyAction="http://tempuri.org/IAutoOCRService2/DeleteJobsResponse")]
        int DeleteJobs(int days);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IAutoOCRService2/DeleteJobs", ReplyAction="http://tempuri.org/IAutoOCRService2/DeleteJobsResponse")]
        System.IAsyncResult BeginDeleteJobs(int days, System.AsyncCallback callback, object asyncState);
        
        int EndDeleteJobs(System.IAsyncResult result);
    }
}
