/*
 * Checks the connector's response types. A JSON round trip with type names keeps the concrete item
 * classes, and Accept rewrites item hashes through a visitor. Union merges two responses of one
 * kind, and ToErrorResponse maps exception types to an error group, a sub-code and data entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyleNo.Connector.Model;
using CyleNo.Connector.Response;
using CyleNo.Connector.Translator;
using CyleNo.Exceptions.Data;
using CyleNo.Exceptions.DatabaseLayer;
using CyleNo.Exceptions.Ops;
using CyleNo.Runtime.Interfaces.Operations;
using Newtonsoft.Json;
using Xunit;

namespace CyleNo.Tests
{
    public class ConnectorTests
    {
        /// <summary>
        /// Prefixes "h" to whatever value it receives, so the expected strings show which value was
        /// used: an item with Id 2 comes back with Hash "h2".
        /// </summary>
        private class IdVisitor : IResponseVisitor
        {
            public string Apply(string hash, long targetId) { return "h" + targetId; }
            public string Apply(string hash) { return "h" + hash; }
        }

        /// <summary>
        /// A one-byte file item; only Name, Id and PId matter to the tests here.
        /// </summary>
        private static FileModel File(string name, long id, long pid)
        {
            return new FileModel(name, 1, DateTime.UtcNow, "x", "y", "owner") { Id = id, PId = pid };
        }

        [Fact]
        public void JsonRoundTripKeepsItemTypes()
        {
            var dir = new DirectoryModel("docs", "d", "r", "owner", DateTime.UtcNow, "w0_");
            var list = new ListResponse { SubItems = new List<ObjectModel> { File("a.txt", 2, 1), dir } };
            // With TypeNameHandling.Auto, Json.NET writes a $type entry wherever the actual type
            // differs from the declared ObjectModel, which is what lets each item be rebuilt as
            // FileModel or DirectoryModel.
            var settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };

            var back = JsonConvert.DeserializeObject<ListResponse>(JsonConvert.SerializeObject(list, settings), settings);

            var items = back.SubItems.ToList();
            Assert.Equal("a.txt", Assert.IsType<FileModel>(items[0]).Name);
            Assert.Equal("docs", Assert.IsType<DirectoryModel>(items[1]).Name);
        }

        [Fact]
        public void AcceptRemapsHashByIdAndParentHashByPId()
        {
            var r = new ChangeItemsResponse();
            r.Added.Add(File("a", 2, 1));
            r.Deleted.Add(File("b", 4, 3));

            r.Accept(new IdVisitor());

            // Hash follows Id and ParentHash follows PId, for added and deleted items alike: the
            // added file with Id 2 and PId 1 yields "h2" and "h1".
            Assert.Equal(new[] { "h2", "h1", "h4", "h3" },
                new[] { r.Added[0].Hash, r.Added[0].ParentHash, r.Deleted[0].Hash, r.Deleted[0].ParentHash });
        }

        [Fact]
        public void UnionAppendsItemsAndFailures()
        {
            var a = new AddItemResponse();
            a.Added.Add(File("a", 1, 0));
            var b = new AddItemResponse();
            b.Added.Add(File("b", 2, 0));
            b.SetError("c", new ErrorResponse());

            // The argument's items come before the receiver's, giving "a" then "b", and the
            // failure keyed "c" set on b is carried into the result.
            var u = (AddItemResponse)b.Union(a);

            Assert.Equal(new[] { "a", "b" }, u.Added.Select(x => x.Name));
            Assert.Equal(new[] { "c" }, u.Failures);

            var m = (ModifyItemResponse)new ModifyItemResponse { Succeeded = new List<string> { "e" } }
                .Union(new ModifyItemResponse { Succeeded = new List<string> { "d" } });
            var r = (RemoveItemResponse)new RemoveItemResponse { Removed = new List<string> { "g" } }
                .Union(new RemoveItemResponse { Removed = new List<string> { "f" } });
            // The same order holds for modify and remove responses: the argument's "d" and "f"
            // precede the receiver's "e" and "g".
            Assert.Equal(new[] { "d", "e" }, m.Succeeded);
            Assert.Equal(new[] { "f", "g" }, r.Removed);
        }

        [Fact]
        public void ExceptionsMapToGroupSubCodeAndData()
        {
            // Each tuple holds an exception, its expected group, its expected sub-code, and an
            // optional data key with its expected value. For example, FileContentNotAvailable(7)
            // must give the Operation group, FileContentUnavailable and Data["fileId"] == "7", so
            // numbers are stored as strings. OutdatedRevisionError falls in the System group with
            // UnknownError yet still carries expectedRevision.
            var cases = new List<Tuple<Exception, ErrorGroup, int, string, string>>
            {
                Tuple.Create<Exception, ErrorGroup, int, string, string>(new WrongInputArgument(), ErrorGroup.Data, (int)DataProcessingResult.ArgumentError, null, null),
                Tuple.Create<Exception, ErrorGroup, int, string, string>(new DataException(), ErrorGroup.Data, (int)DataProcessingResult.FileNotFound, null, null),
                Tuple.Create<Exception, ErrorGroup, int, string, string>(new NameAlreadyInUse("a", "a (1)"), ErrorGroup.Operation, (int)OperationProcessingResult.FileNameWasOccupied, "possibleName", "a (1)"),
                Tuple.Create<Exception, ErrorGroup, int, string, string>(new FileContentNotAvailable(7), ErrorGroup.Operation, (int)OperationProcessingResult.FileContentUnavailable, "fileId", "7"),
                Tuple.Create<Exception, ErrorGroup, int, string, string>(new ParentHasBeenDeleted(8), ErrorGroup.Operation, (int)OperationProcessingResult.ParentHasBeenDeleted, "pId", "8"),
                Tuple.Create<Exception, ErrorGroup, int, string, string>(new TargetHasBeenDeleted(9), ErrorGroup.Operation, (int)OperationProcessingResult.TargetHasBeenDeleted, "id", "9"),
                Tuple.Create<Exception, ErrorGroup, int, string, string>(new OperationException(), ErrorGroup.Operation, (int)OperationProcessingResult.OtherCause, null, null),
                Tuple.Create<Exception, ErrorGroup, int, string, string>(new OutdatedRevisionError(3), ErrorGroup.System, (int)SystemProcessingResult.UnknownError, "expectedRevision", "3"),
            };

            foreach (var c in cases)
            {
                var r = c.Item1.ToErrorResponse();
                Assert.Equal((int)c.Item2, r.ErrorCode);
                Assert.Equal(c.Item3, r.SubErrorCode);
                // A null key means that exception is expected to add no data entry worth checking,
                // so only the codes are compared.
                if (c.Item4 != null)
                    Assert.Equal(c.Item5, r.Data[c.Item4]);
            }
        }
    }
}
