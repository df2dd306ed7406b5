/*
 * Asks the cloud print API, under the printmachineservice route, for the MQTT broker port and
 * returns that wrapped result without awaiting or unwrapping it.
 */
using Zalbelia.CloudPrint.Api;
using Zalbelia.CloudPrint.Model;
using Zalbelia.DataStructure;


namespace Zalbelia.CloudPrint.Printers;

public class PrintMachineStorageService
{
    private CloudPrintCognitoApi cloudPrintCognitoApi;
    private const string ROUTE = "printmachineservice";
    public PrintMachineStorageService(CloudPrintCognitoApi cloudPrintCognitoApi)
    {
        this.cloudPrintCognitoApi = cloudPrintCognitoApi;
    }

    public Task<IResultMonad<int>> GetMqttBrokerPort()
    {
        return cloudPrintCognitoApi.Get<int>(ROUTE, "mqtt-broker-port");
    }
}
