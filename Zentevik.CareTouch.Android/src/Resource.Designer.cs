#pragma warning disable 1591

namespace Zentevik.CareTouch.Android
{
	public partial class Resource
	{
		static Resource()
		{
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
	}
}
#pragma warning restore 1591
