/*
 * Sends a problem request to a solve server and turns the reply into a Result. Agent keeps at most
 * one request in flight. solve creates a Result and a platform accessor, and the accessor later
 * calls notifyConnectionFinished or notifyConnectionFailed, which act only when the reply comes
 * from the current accessor. A reply must start with a fixed four-byte signature and a two-byte
 * big-endian status that maps to a ReturnCode; the bytes after those six become the result data.
 * Each outcome updates the Result, tells the monitor and clears the accessor. All outcomes except
 * network and connection failures also record a solved or failed problem with the account manager.
 */
using System;

namespace FXCore
{
    public struct Solver
    {
        public struct Request
        {
            public readonly string requestString;

            public Request(string requestString)
            {
                this.requestString = requestString;
            }
        }

        public class Result
        {
            public enum Code: int
            {
                success,
                fail,
            }

            public enum ErrorCode: int
            {
                errorNone = 0,
                networkFail = 1,
                connectionFail = 2,
                solverDataFail = 3,
            }

            public enum ReturnCode: int
            {
                returnNone = 0,
                solverSuccess = 1,
                solverFail = 2,
                solverInternalError = 3,
                solverInputError = 4,
                solverPresentationError = 5,
                solverEncodeError = 6,
            }

            /// <summary>
            /// Wire status values carried in bytes 4 and 5 of a reply. applyReturnCode and codeFor
            /// translate between these values and ReturnCode.
            /// </summary>
            public const int solverSuccess = 0x100;
            public const int solverFailed = 0x200;
            public const int solverError = 0x300;
            public const int solverProblemInputError = 0x301;
            public const int solverBuildCharacterError = 0x302;
            public const int solverEncodeError = 0x303;

            public readonly Request request;

            /// <summary>
            /// Returns null for any value outside the six known codes, and checkSolutionHeader
            /// passes that null on as bad data. For example, 0x301 maps to solverInputError.
            /// </summary>
            public static ReturnCode? applyReturnCode(int rcode)
            {
                switch(rcode)
                {
                    case Result.solverSuccess:
                        return ReturnCode.solverSuccess;
                    case Result.solverFailed:
                        return ReturnCode.solverFail;
                    case Result.solverError:
                        return ReturnCode.solverInternalError;
                    case Result.solverProblemInputError:
                        return ReturnCode.solverInputError;
                    case Result.solverBuildCharacterError:
                        return ReturnCode.solverPresentationError;
                    case Result.solverEncodeError:
                        return ReturnCode.solverEncodeError;
                    default:
                        return null;
                }
            }

            /// <summary>
            /// Inverse of applyReturnCode, except that returnNone maps to 0, which applyReturnCode
            /// does not accept.
            /// </summary>
            public static int codeFor(ReturnCode returnCode)
            {
                switch (returnCode)
                {
                    case ReturnCode.returnNone:
                        return 0;
                    case ReturnCode.solverSuccess:
                        return Result.solverSuccess;
                    case ReturnCode.solverFail:
                        return Result.solverFailed;
                    case ReturnCode.solverInternalError:
                        return Result.solverError;
                    case ReturnCode.solverInputError:
                        return Result.solverProblemInputError;
                    case ReturnCode.solverPresentationError:
                        return Result.solverBuildCharacterError;
                    case ReturnCode.solverEncodeError:
                        return Result.solverEncodeError;
                    default:
                        Assert.DebugFalse();
                        return -1;
                }
            }

            /// <summary>
            /// A new result starts as success with no error code, no return code and no data; later
            /// outcomes overwrite these fields.
            /// </summary>
            public Result(Request request)
            {
                this.request = request;
                result = Code.success;
                errorCode = ErrorCode.errorNone;
                returnCode = ReturnCode.returnNone;
                data = null;
            }

            public Code result { get; set; }
            public ErrorCode errorCode { get; set; }
            public ReturnCode returnCode { get; set; }
            public byte[] data { get; set; }
        }

        public class Agent: AccessorMonitor
        {
            private AgentMonitor __monitor;
            /// <summary>
            /// Holds the agent that create made most recently; create and delete manage this slot.
            /// </summary>
            private static Agent __activeAgent;

            public static Agent create(AgentMonitor monitor)
            {
                // Before a new agent is made, the previous one is cleared, which cancels its
                // accessor and drops its monitor.
                if(__activeAgent != null) { delete(__activeAgent); }
                __activeAgent = new Agent(monitor);
                return __activeAgent;
            }

            /// <summary>
            /// Clears and forgets the current active agent whichever agent is passed in, and does
            /// nothing if none is active.
            /// </summary>
            public static void delete(Agent agent)
            {
                if(__activeAgent != null)
                {
                    __activeAgent.clear();
                    __activeAgent = null;
                }
            }

            public AgentMonitor monitor { get { return __monitor; } }

            public Agent(AgentMonitor monitor)
            {
                __monitor = monitor;
            }

            /// <summary>
            /// After clear the monitor is null, so later outcomes on this agent reach no monitor
            /// through the ?. calls.
            /// </summary>
            public void clear()
            {
                if (serverAccessor != null)
                {
                    serverAccessor.cancel();
                    serverAccessor = null;
                }
                __monitor = null;
            }

            public Result result { get; private set; }
            public Request? request { get { return result?.request; } }
            public Server.Accessor serverAccessor { get; private set; }
            public bool isAcceesingServer { get { return serverAccessor != null; } }

            public Network.Url solveServerUrl { get { return new Network.Url(UserAccount.accountManager.problemSolverAddress); } }

            /// <summary>
            /// Refuses, returning false and keeping the current result, while a request is in
            /// flight or when the account check fails. Otherwise it replaces result and starts a
            /// request. A true return means the request was sent, not that the problem was solved.
            /// </summary>
            public bool solve(Request rqst)
            {
                if(serverAccessor != null)
                {
                    return false;
                }
                if(!checkUserAccount())
                {
                    return false;
                }
                result = new Result(rqst);
                string message = rqst.requestString;
                serverAccessor = Platform.createAccessor(this);
                // A missing accessor or a refused request is reported as networkFail, which shows
                // a dialog, notifies the monitor and clears the accessor.
                if(serverAccessor != null && serverAccessor.request(solveServerUrl, message))
                {
                    Logger.solver("Solver request: " + message, false);
                    return true;
                }
                else
                {
                    onConnectionFailed(Result.ErrorCode.networkFail);
                    return false;
                }
            }

            /// <summary>
            /// Cancels only while a request is in flight. The monitor hears solverCanceled, and
            /// result keeps whatever state it had.
            /// </summary>
            public void cancel()
            {
                if (isAcceesingServer)
                {
                    if (serverAccessor != null)
                    {
                        serverAccessor.cancel();
                        serverAccessor = null;
                    }
                    monitor?.solverCanceled(this);
                }
                else
                {
                    Assert.Debug(serverAccessor == null);
                }
            }

            public void notifyConnectionFinished(Server.Accessor accessor, Network.Response response, byte[] netData)
            {
                // Replies from any accessor other than the current one are ignored, so a cancelled
                // or replaced request cannot change the result.
                if(accessor == serverAccessor)
                {
                    var checked_rcode = checkSolutionHeader(netData);
                    if (checked_rcode != null)
                    {
                        // Strips the six header bytes; a 10-byte reply leaves 4 bytes of data.
                        byte[] data = new byte[netData.Length - 6];
                        Array.Copy(netData, 6, data, 0, data.Length);
                        onConnectionFinished((Result.ReturnCode)checked_rcode, data);
                    }
                    else
                    {
                        onConnectionFailed(Result.ErrorCode.solverDataFail);
                    }
                }
            }

            private void onConnectionFinished(Result.ReturnCode rcode, byte[] data)
            {
                // Success, fail, internal error and presentation error all store the data and
                // reach the monitor through solverSuccess. Input and encode errors show a dialog
                // and go through solverFailed.
                switch(rcode)
                {
                    case Result.ReturnCode.solverSuccess:
                    case Result.ReturnCode.solverFail:
                    case Result.ReturnCode.solverInternalError:
                    case Result.ReturnCode.solverPresentationError:
                        Assert.Debug(result != null);
                        result.returnCode = rcode;
                        result.data = data;
                        // The monitor is called before the accessor is cleared, so
                        // isAcceesingServer still reports true during the callback.
                        monitor?.solverSuccess(this);
                        serverAccessor = null;
                        if (rcode == Result.ReturnCode.solverSuccess)
                        {
                            UserAccount.accountManager.solvedOneProblem();
                        }
                        else
                        {
                            UserAccount.accountManager.failedOneProblem();
                        }
                        break;
                    case Result.ReturnCode.solverInputError:
                    case Result.ReturnCode.solverEncodeError:
                        Assert.Debug(result != null);
                        result.returnCode = rcode;
                        var errmsg = "";
                        switch(rcode)
                        {
                            case Result.ReturnCode.solverInputError:
                                errmsg = "Problem sovler failed in understanding the input problem. Check the input in editor!";
                                break;
                            case Result.ReturnCode.solverEncodeError:
                                errmsg = "Problme solver failed(internal-error).";
                                break;
                            default:
                                Assert.DebugFalse();
                                break;
                        }
                        Platform.showDialog(errmsg);
                        monitor?.solverFailed(this);
                        serverAccessor = null;
                        UserAccount.accountManager.failedOneProblem();
                        break;
                    default:
                        Assert.DebugFalse();
                        break;
                }
            }

            public void notifyConnectionFailed(Server.Accessor accessor, Network.Response error)
            {
                // Also requires a request in flight, so a failure that arrives after cancel or
                // completion is ignored.
                if (serverAccessor != null && serverAccessor == accessor)
                {
                    onConnectionFailed(Result.ErrorCode.connectionFail);
                }
            }

            private void onConnectionFailed(Result.ErrorCode ecode)
            {
                if(result != null)
                {
                    result.errorCode = ecode;
                    var msg = "";
                    switch(ecode)
                    {
                        // Network and connection failures do not count against the account; only
                        // solverDataFail records a failed problem.
                        case Result.ErrorCode.networkFail:
                        case Result.ErrorCode.connectionFail:
                            msg = "Connection failed. Check network connection";
                            break;
                        case Result.ErrorCode.solverDataFail:
                            UserAccount.accountManager.failedOneProblem();
                            msg = "Server failed. Maybe this problem is unsolveable, try another problem";
                            break;
                        default:
                            Assert.DebugFalse();
                            break;
                    }
                    if (msg.Length > 0) { Platform.showDialog(msg); }
                    monitor?.solverFailed(this);
                    serverAccessor = null;
                }
                else
                {
                    Assert.DebugFalse();
                }
            }

            private bool checkUserAccount()
            {
                return true;
            }

            /// <summary>
            /// Needs at least six bytes: a fixed four-byte signature followed by a big-endian
            /// 16-bit status. For example, status bytes 0x03 and 0x02 give 0x302, which maps to
            /// solverPresentationError. Short data or a signature mismatch returns null.
            /// </summary>
            private Result.ReturnCode? checkSolutionHeader(byte[] data)
            {
                if(data.Length < 6) { return null; }
                byte byte_00 = 0xa3;
                byte byte_01 = 0x0b;
                byte byte_02 = 0xcc;
                byte byte_03 = 0x76;
                if(data[0] == byte_00 && data[1] == byte_01 && data[2] == byte_02 && data[3] == byte_03)
                {
                    return Result.applyReturnCode(data[4] << 8 | data[5]);
                }
                else
                {
                    return null;
                }
            }
        }

    }
}
