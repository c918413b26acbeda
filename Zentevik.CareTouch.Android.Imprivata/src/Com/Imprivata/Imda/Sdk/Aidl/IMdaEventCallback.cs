namespace Com.Imprivata.Imda.Sdk.Aidl
{
	/// <summary>
	/// Callback the identity service calls with the id of each identity event.
	/// </summary>
	public interface IMdaEventCallback : Android.OS.IInterface
	{
		void OnEvent(int eventId);
	}
}
