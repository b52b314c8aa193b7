/*
 * Declares how the app's package id, name and version are read.
 */
namespace SmartTask.Interfaces
{ 
    public interface IAppInfoProvider
    { 	
		string GetPackageId();
		string GetAppName();
		string GetAppVersion();
	}
}
