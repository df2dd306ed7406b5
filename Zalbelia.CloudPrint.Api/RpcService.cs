/*
 * Posts a fill request to the fill action of the rpc service through CloudPrintCognitoApi and
 * returns its boolean result.
 */
using Zalbelia.CloudPrint.Model;
using Zalbelia.DataStructure;

namespace Zalbelia.CloudPrint.Api;

public class RpcService(
    CloudPrintCognitoApi cloudPrintCognitoApi)
{
    private const string SERVICE = "rpc";
    
    public Task<IResultMonad<bool>> Fill(RpcFillReq rpcFillReq)
    {
        return cloudPrintCognitoApi.Post<RpcFillReq, bool>(
            SERVICE,
            rpcFillReq,
            "fill");
    }
}
