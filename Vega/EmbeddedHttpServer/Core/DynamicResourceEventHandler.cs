/*
 * Declares a delegate that returns nothing and receives the HttpResponse, a writable stream that
 * sends its headers on the first write.
 */
namespace EmbeddedHttpServer.Core
{
    public delegate void DynamicResourceEventHandler(HttpResponse response);
}
