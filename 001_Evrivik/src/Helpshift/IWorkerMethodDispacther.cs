/*
 * Contract to dispatch an API call by method identifier and API name, with an argument array.
 */
namespace Helpshift
{
    public interface IWorkerMethodDispacther
    {
        void resolveAndCallApi(string methodIdentifier, string api, object[] args);
    }
}
