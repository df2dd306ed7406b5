"""Stand-in for the cloud print API (a server that commands print machines) and for the update
server, for runs and tests on this machine. Python with Flask and boto3.

Serves under /api the routes the service calls, answering in the JSON form ResultJsonConverter
reads ({"type": 0, "value": ...} or {"type": 1, "errors": [...]}); GET /stub/calls lists the calls
received. Registration tokens, scanners,
file-push directory maps, the MQTT broker port and the update version come from cloud_data.json
(read again on every call, so edits take effect at once). Registering provisions moto at
AWS_ENDPOINT_URL: a Cognito user pool and app client, a user with the organization's GlobalDbId,
an identity pool, an SQS queue and the S3 bucket cloud-print. /cloudbridge/ is the update server,
reached by the service through HTTP_PROXY. Every call is printed (method, path, body).

Run: python3 stubs/cloud_api.py [port]   (default 3333; CLOUD_DATA names another data file)
"""
import io
import json
import os
import secrets
import sys
import uuid
import zipfile

import boto3
from flask import Flask, Response, request

HERE = os.path.dirname(os.path.abspath(__file__))
DATA_FILE = os.environ.get("CLOUD_DATA", os.path.join(HERE, "cloud_data.json"))
ENDPOINT = os.environ.get("AWS_ENDPOINT_URL", "http://127.0.0.1:5000")
BUCKET = "cloud-print"

app = Flask(__name__)
printers = {}  # printer name -> Printer
pongs = []
fills = []
jobs = []
calls = []  # every call received, for /stub/calls


def data():
    with open(DATA_FILE) as f:
        return json.load(f)


def ok(value):
    return Response(json.dumps({"type": 0, "value": value}), 200, mimetype="application/json")


def error(kind, message, status=200):
    body = {"type": 1, "errors": [{"type": kind, "message": message}], "warnings": []}
    return Response(json.dumps(body), status, mimetype="application/json")


@app.before_request
def log_call():
    print(f"{request.method} {request.path} {request.get_data(as_text=True)}", flush=True)
    if not request.path.startswith("/stub/"):
        calls.append({"method": request.method, "path": request.path, "body": request.get_data(as_text=True)})


@app.get("/stub/calls")
def received_calls():
    """The calls received so far, oldest first, so that a run or a test can read what arrived."""
    return Response(json.dumps(calls), 200, mimetype="application/json")


def aws(service, region):
    return boto3.client(service, region_name=region, endpoint_url=ENDPOINT,
                        aws_access_key_id="stub", aws_secret_access_key="stub")


def provision(name, global_db_id, region):
    idp = aws("cognito-idp", region)
    pool = idp.create_user_pool(PoolName=f"cloud-print-{name}", Schema=[
        {"Name": "GlobalDbId", "AttributeDataType": "String", "Mutable": True}])["UserPool"]["Id"]
    client = idp.create_user_pool_client(
        UserPoolId=pool, ClientName=name,
        ExplicitAuthFlows=["ALLOW_USER_PASSWORD_AUTH", "ALLOW_REFRESH_TOKEN_AUTH"])["UserPoolClient"]["ClientId"]
    username, password = f"machine-{name}", "Pw1!" + secrets.token_urlsafe(12)
    idp.admin_create_user(UserPoolId=pool, Username=username, MessageAction="SUPPRESS",
                          UserAttributes=[{"Name": "custom:GlobalDbId", "Value": str(global_db_id)}])
    idp.admin_set_user_password(UserPoolId=pool, Username=username, Password=password, Permanent=True)
    identity_pool = aws("cognito-identity", region).create_identity_pool(
        IdentityPoolName=f"cloud_print_{name}", AllowUnauthenticatedIdentities=False,
        CognitoIdentityProviders=[{"ProviderName": f"cognito-idp.{region}.amazonaws.com/{pool}",
                                   "ClientId": client}])["IdentityPoolId"]
    queue = aws("sqs", region).create_queue(QueueName=f"cloud-print-{name}")["QueueUrl"]
    s3 = aws("s3", region)
    if BUCKET not in [b["Name"] for b in s3.list_buckets().get("Buckets", [])]:
        s3.create_bucket(Bucket=BUCKET, CreateBucketConfiguration={"LocationConstraint": region})
    return {"username": username, "clientId": client, "password": password, "queueUrl": queue,
            "userPoolId": pool, "identityPoolId": identity_pool,
            "printerServiceUniversalId": str(uuid.uuid4()), "region": region}


@app.post("/api/public/service-registration/<action>")
def register(action):
    body = request.get_json(force=True)
    settings = data()
    org = settings["registrationTokens"].get(body.get("token") or "")
    if org is None:
        return error("InvalidRegistrationToken", f"Unknown registration token for {action}")
    name = f"{body.get('machineName', 'machine')}-{secrets.token_hex(3)}".lower()
    answer = provision(name, org["globalDbId"], settings["region"])
    answer["acrobatLocation"] = body.get("acrobatLocation") or ""
    return ok(answer)


@app.before_request
def require_sign_in():
    if request.path.startswith("/api/print-service/") and not request.headers.get("X-Authorization-Cognito"):
        return error("Unauthorized", "X-Authorization-Cognito is missing", 401)


@app.post("/api/print-service/log")
def log():
    return ok({"value": True})


@app.get("/api/print-service/printer")
def get_printers():
    return ok(list(printers.values()))


@app.post("/api/print-service/printer/update")
def update_printers():
    body = request.get_json(force=True)
    for name in body.get("printerNames") or []:
        printer = printers.setdefault(name, {"universalId": str(uuid.uuid4()), "name": name})
        printer["pageSizes"] = (body.get("printerPageSizes") or {}).get(name, [])
    return ok({"printers": [printers[n] for n in body.get("printerNames") or []]})


@app.get("/api/print-service/printer/pong")
def pong():
    pongs.append(request.headers.get("X-Authorization-Cognito"))
    return ok({"value": len(pongs)})


@app.post("/api/print-service/rpc/fill")
def fill():
    body = request.get_json(force=True)
    fills.append(body)
    return ok(body.get("value") == "true")


@app.get("/api/print-service/scanner")
def scanners():
    return ok(data()["scanners"])


@app.post("/api/print-service/scanner-job")
def scanner_job():
    body = request.get_json(force=True)
    scanner = next((s for s in data()["scanners"] if s["universalId"] == body.get("scanner")), None)
    if scanner is None:
        return error("ScannerNotFound", f"No scanner {body.get('scanner')}")
    jobs.append(body)
    return ok({"scannerJob": {"id": len(jobs), "payload": body.get("payload"), "name": scanner["name"],
                              "scanner": scanner}})


@app.get("/api/print-service/file-push-directory-map")
def directory_maps():
    return ok(data()["filePushDirectoryMaps"])


@app.post("/api/print-service/file-push-job")
def file_push_job():
    body = request.get_json(force=True)
    directory_map = next((m for m in data()["filePushDirectoryMaps"]
                          if m["universalId"] == body.get("filePushDirectoryMap")), None)
    if directory_map is None:
        return error("DirectoryMapNotFound", f"No file push directory map {body.get('filePushDirectoryMap')}")
    jobs.append(body)
    return ok({"filePushJob": {"id": len(jobs), "fileStoragePath": body.get("fileStoragePath"),
                               "name": body.get("fileNameAndExtension"), "filePushDirectoryMap": directory_map}})


@app.get("/api/print-service/printmachineservice/mqtt-broker-port")
def mqtt_broker_port():
    return ok(data()["mqttBrokerPort"])


@app.post("/api/print-service/printerjob/print-job-completed")
def print_job_completed():
    body = request.get_json(force=True)
    known = any(p["universalId"] == body.get("printerUniqueId") for p in printers.values())
    return ok({"value": known})


@app.get("/cloudbridge/cloud_version_file.json")
def version_file():
    update = data().get("update")
    if not update:
        return Response("not found", 404)
    return Response(json.dumps({"Version": update["version"],
                                "DownloadUrl": f"http://{request.host}/cloudbridge/cloud_print.zip"}),
                    200, mimetype="application/json")


@app.get("/cloudbridge/cloud_print.zip")
def update_zip():
    update = data()["update"]
    content = io.BytesIO()
    with zipfile.ZipFile(content, "w") as archive:
        archive.write(os.path.join(HERE, update["exeFile"]), "Zalbelia.CloudPrint.Windows.Service.exe")
    return Response(content.getvalue(), 200, mimetype=update.get("contentType", "application/zip"))


if __name__ == "__main__":
    app.run(host="127.0.0.1", port=int(sys.argv[1]) if len(sys.argv) > 1 else 3333, threaded=True)
