/*
 * Base for page handlers: for each request, ASP.NET calls ProcessRequest, which runs the
 * subclass's OnInit with the context and then its Render into the response.
 */
namespace Ixlelin.Framework
{
	using System.Web;
	using System.Web.UI;

	public abstract class AComponent : IHttpHandler
	{
		public string APP_PATH
		{
			get { return HttpRuntime.AppDomainAppPath; }
		}

		public bool IsReusable
		{
			// False makes ASP.NET create a new handler for each request, so state a subclass sets
			// in OnInit serves one request only.
			get { return false; }
		}

		public void ProcessRequest(HttpContext objHttpContext)
		{
			OnInit(objHttpContext);
			Render(new HtmlTextWriter(objHttpContext.Response.Output));
		}

		public abstract void OnInit(HttpContext objHttpContext);

		public abstract void Render(HtmlTextWriter objTextWriter);
	}
}
