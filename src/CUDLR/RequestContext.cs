/*
 * Wraps one HttpListener request with routing state: the URL-unescaped path, a regex match, a pass
 * flag and a route index, plus shortcuts to the request and response.
 */
using System.Text.RegularExpressions;
using System.Net;
using UnityEngine;

namespace CUDLR
{
	public class RequestContext
	{
		public HttpListenerContext context;
		public Match match;
		public bool pass ;
		public string path;
		public int currentRoute;

		public RequestContext(HttpListenerContext ctx)
		{
			this.context = ctx;
			match = null;
			pass = false;
			// 1.3.0 unity no longer provides default unescape... Manually unescape request.
			path = WWW.UnEscapeURL(context.Request.Url.AbsolutePath);
			// The root path is served as /index.html.
			if (path == "/")
				path = "/index.html";
			currentRoute = 0;
		}

		public HttpListenerRequest Request { get { return context.Request; } }
		public HttpListenerResponse Response { get { return context.Response; } }
	}
}
