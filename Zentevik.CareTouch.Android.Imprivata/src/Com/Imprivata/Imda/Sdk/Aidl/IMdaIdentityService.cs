using Android.Runtime;

namespace Com.Imprivata.Imda.Sdk.Aidl
{
	/// <summary>
	/// The identity service's calls, in transaction-code order. Calls that return long return a
	/// result code, 0 on success.
	/// </summary>
	public interface IMdaIdentityService : Android.OS.IInterface
	{
		long GetServerApiVersion();

		void Log(int severityId, string message);

		long GetMdaState();

		JavaDictionary GetUserIdentity();

		long SubscribeForMdaEvents(IMdaEventCallback callback);

		long UnsubscribeFromMdaEvents(IMdaEventCallback callback);

		/// <summary>Fills credentials with the values of the named fields.</summary>
		long GetUserCredentials(JavaList credentialFields, JavaDictionary credentials);

		long CheckCanSetUserCredentials();

		long SetUserCredentials(JavaDictionary credentials);

		long GetUserCredentialsBundle(JavaList credentialFields, Android.OS.Bundle credentials);

		/// <summary>Fills output with the new session's id.</summary>
		long OpenCriticalAlarmSession(Android.OS.Bundle output);

		long ActivateCriticalAlarmSession(string sessionUuid);

		long CloseCriticalAlarmSession(string sessionUuid);
	}
}
