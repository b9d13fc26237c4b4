using System.CodeDom.Compiler;
[assembly: Android.Runtime.ResourceDesignerAttribute("ITMSmobileApp.Droid.Resource", IsApplication=true)]

namespace ITMSmobileApp.Droid
{
	[GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.2.120")]
	public partial class Resource
	{
		static Resource()
		{
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
	}
}
