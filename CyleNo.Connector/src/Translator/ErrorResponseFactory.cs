/*
 * Turns processing results and exceptions into ErrorResponse objects. A static table maps each
 * ErrorGroup to its top-level message. Each FromCommandResult overload picks a fixed group from
 * its parameter type and stores the result value as the sub error code. For exceptions, Interpret
 * classifies the exception into a group and code pair and writes details into a dictionary, and
 * ToErrorResponse wraps both into a response.
 */
using System;
using System.Collections.Generic;
using CyleNo.Connector.Response;
using CyleNo.Runtime.Interfaces.Operations;
using CyleNo.Exceptions.Ops;
using CyleNo.Exceptions.Data;
using CyleNo.Exceptions.DatabaseLayer;

namespace CyleNo.Connector.Translator
{
    public static class ErrorResponseFactory
    {
        /// <summary>
        /// Filled once by the static constructor with one message per group. A lookup for a group
        /// missing here throws KeyNotFoundException.
        /// </summary>
        public static Dictionary<int, string> _errorMessages = new Dictionary<int,string>();

        static ErrorResponseFactory()
        {
            _errorMessages.Add((int)ErrorGroup.Data, "Data cannot be found.");
            _errorMessages.Add((int)ErrorGroup.System, "CyleNo system went wrong.");
            _errorMessages.Add((int)ErrorGroup.Operation, "Operation cannot proceed.");
            _errorMessages.Add((int)ErrorGroup.Security, "Authentication required.");
        }


        public static ErrorResponse FromCommandResult(SystemProcessingResult result)
        {
            var errorGroup = ErrorGroup.System;
            // In every overload the sub message stays empty. For example, passing a
            // DataProcessingResult to the data overload gives ErrorCode equal to the Data group
            // value, the message "Data cannot be found." and SubErrorCode equal to the result cast
            // to int.
            var response = new ErrorResponse((int)errorGroup, _errorMessages[(int)errorGroup]);

            response.SetSubError((int)result, string.Empty);

            return response;
        }

        public static ErrorResponse FromCommandResult(DataProcessingResult result)
        {
            var errorGroup = ErrorGroup.Data;
            var response = new ErrorResponse((int)errorGroup, _errorMessages[(int)errorGroup]);

            response.SetSubError((int)result, string.Empty);

            return response;
        }


        public static ErrorResponse FromCommandResult(SecurityProcessingResult result)
        {
            var errorGroup = ErrorGroup.Security;
            var response = new ErrorResponse((int)errorGroup, _errorMessages[(int)errorGroup]);

            response.SetSubError((int)result, string.Empty);

            return response;
        }

        public static ErrorResponse FromCommandResult(OperationProcessingResult result)
        {
            var errorGroup = ErrorGroup.Operation;
            var response = new ErrorResponse((int)errorGroup, _errorMessages[(int)errorGroup]);

            response.SetSubError((int)result, string.Empty);

            return response;
        }

        public static Tuple<int, int> Interpret(this Exception e, Dictionary<string, string> data)
        {
            int eg, ec;

            // There is no else here, so after the expected revision is recorded, the exception is
            // still classified by the checks below like any other.
            if (e is OutdatedRevisionError)
            {
                var re = e as OutdatedRevisionError;
                data["expectedRevision"] = re.ExpectedRevision.ToString();
            }

            if (e is DataException)
            {
                eg = (int)ErrorGroup.Data;

                // Inside the data group, WrongInputArgument becomes ArgumentError and every other
                // DataException becomes FileNotFound.
                if (e is WrongInputArgument)
                {
                    ec = (int)DataProcessingResult.ArgumentError;
                }
                else
                {
                    ec = (int)DataProcessingResult.FileNotFound;
                }
            }
            else if (e is OperationException)
            {
                eg = (int)ErrorGroup.Operation;

                // Each known operation exception adds its own keys to data: name and possibleName,
                // fileId, pId, or id.
                if (e is NameAlreadyInUse)
                {
                    ec = (int)OperationProcessingResult.FileNameWasOccupied;
                    if (data != null)
                    {
                        var ne = e as NameAlreadyInUse;

                        data["name"] = ne.GivenName;
                        data["possibleName"] = ne.PossibleName;
                    }

                }
                else if (e is FileContentNotAvailable)
                {
                    ec = (int)OperationProcessingResult.FileContentUnavailable;
                    var oe = e as FileContentNotAvailable;

                    data["fileId"] = oe.FileId.ToString();
                }
                else if (e is ParentHasBeenDeleted)
                {
                    ec = (int)OperationProcessingResult.ParentHasBeenDeleted;
                    var phe = e as ParentHasBeenDeleted;
                    data["pId"] = phe.PId.ToString();
                }
                else if (e is TargetHasBeenDeleted)
                {
                    ec = (int)OperationProcessingResult.TargetHasBeenDeleted;
                    var the = e as TargetHasBeenDeleted;

                    data["id"] = the.Id.ToString();
                }
                else
                {
                    // Any other OperationException falls back to OtherCause and adds no data.
                    ec = (int)OperationProcessingResult.OtherCause;
                }
            }
            else
            {
                // Anything that is neither a DataException nor an OperationException maps to the
                // System group with UnknownError.
                eg = (int)ErrorGroup.System;
                ec = (int)SystemProcessingResult.UnknownError;
            }

            return new Tuple<int, int>(eg, ec);
        }

        public static ErrorResponse ToErrorResponse(this Exception e)
        {
            // A fresh dictionary is passed in, so every key Interpret writes ends up in the
            // response's Data.
            Dictionary<string, string> data = new Dictionary<string, string>();
            var r = e.Interpret(data);
            // Item1 picks the top message from the table. For example, NameAlreadyInUse gives the
            // Operation message, FileNameWasOccupied as the sub code, and data holding name and
            // possibleName.
            var response = new ErrorResponse(r.Item1, _errorMessages[r.Item1]);
            response.SetSubError(r.Item2, string.Empty);
            response.Data = data;
            return response;
        }
    }
}
