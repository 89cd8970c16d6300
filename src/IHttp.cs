/*
 * Disposable transport contract for fetching a URI and checking whether the service can be
 * reached.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace WikiPathways
{
  internal interface IHttp : IDisposable
  {
    Task<HttpResponseMessage> ExecuteAsync(Uri method);
    Task<bool> CheckIsOnline();
  }
}
