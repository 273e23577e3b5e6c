using System.Reflection;
using System.Web.Script.Serialization;
using System.Web.UI;

namespace Elsabex.WebService
{
	public abstract class Service
	{
		// Calls the public method named by the form field "method" with the JSON of "data" and the page, and writes its answer as JSON.
		public void Process(Page page)
		{
			JavaScriptSerializer json = new JavaScriptSerializer();
			MethodInfo method = GetType().GetMethod(page.Request.Form["method"], BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
			object data = json.Deserialize(page.Request.Form["data"], method.GetParameters()[0].ParameterType);
			page.Response.ContentType = "application/json";
			page.Response.Write(json.Serialize(method.Invoke(this, new object[] { data, page })));
		}
	}
}
