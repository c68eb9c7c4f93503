/*
 * Two kinds of helpers live here. The Configure methods copy the fields of an access/filter/report
 * or filter/report tuple onto an operation's settable properties. The reader helpers look up an
 * operation by its Identifier string and pass enable, disable, start or stop on to it. If no
 * operation matches, that is not an error: the helper just completes without doing anything.
 */
using System.Linq;
using System.Threading.Tasks;

namespace ObleMex.Rfid
{
    public static class ReaderOperationExtensions
    {
        /// <summary>
        /// Configures the <see cref="IReaderOperationTranspondersAccess"/> operation with the supplied access/filter/report.
        /// </summary>
        /// <param name="operation"><see cref="IReaderOperationTranspondersAccess"/> operation.</param>
        /// <param name="accessFilterReport">Access/filter/report.</param>
        public static void Configure(this IReaderOperationTranspondersAccess operation, TagAccessFilterFields accessFilterReport)
        {
            // Copies the three references as they are, so a null member of the tuple clears the
            // matching property instead of keeping the old value.
            operation.Access = accessFilterReport.Access;
            operation.Filter = accessFilterReport.Filter;
            operation.Report = accessFilterReport.Report;
        }

        /// <summary>
        /// Configures the <see cref="IReaderOperationTransponders"/> operation with the supplied filter/report.
        /// </summary>
        /// <param name="operation"><see cref="IReaderOperationTransponders"/> operation.</param>
        /// <param name="filterReport">Filter/report.</param>
        public static void Configure(this IReaderOperationTransponders operation, TagFilterFields filterReport)
        {
            operation.Filter = filterReport.Filter;
            operation.Report = filterReport.Report;
        }

        public static async Task EnableOperationAsync(this IReader reader, string operationIdentifier)
        {
            // FirstOrDefault takes the first operation whose Identifier matches exactly (ordinal
            // string equality) and yields null when none does, which the check below turns into a
            // no-op.
            var operation = reader.Operations.Where(op => op.Identifier == operationIdentifier).FirstOrDefault();
            if (operation != null)
            {
                await operation.EnableAsync();
            }
        }

        public static async Task DisableOperationAsync(this IReader reader, string operationIdentifier)
        {
            var operation = reader.Operations.Where(op => op.Identifier == operationIdentifier).FirstOrDefault();
            if (operation != null)
            {
                await operation.DisableAsync();
            }
        }

        public static Task StartOperationAsync(this IReader reader, string operationIdentifier)
        {
            var operation = reader.Operations.Where(op => op.Identifier == operationIdentifier).FirstOrDefault();
            // The operation's own task is returned unawaited, so its failure reaches the caller;
            // for ReaderOperation, starting before EnableAsync gives a task faulted with
            // InvalidOperationException.
            if (operation != null)
                return operation.StartAsync();
            return Task.FromResult<bool>(true);
        }

        public static Task StopOperationAsync(this IReader reader, string operationIdentifier)
        {
            var operation = reader.Operations.Where(op => op.Identifier == operationIdentifier).FirstOrDefault();
            if (operation != null)
                return operation.StopAsync();
            return Task.FromResult<bool>(true);
        }
    }
}
