/*
 * Provides the building blocks for queued facade operations. Arguments is the common base of all
 * argument objects. OperationInfo wraps per-operation content and may carry the expected argument
 * type as a generic tag. Operation pairs such an info with its arguments. CommonOperations holds
 * one static info per known operation, each created with a flag that marks it as a multi-database
 * operation or not.
 */
namespace Quest.Schema.Common.Facade.Interfaces.Operations.Base
{
    public abstract class Arguments
    {
    }

    /// <summary>
    /// Used by the operations that take no input: PrepareMapping, ImpactAnalysis,
    /// MakeRollbackScript and MakeBackup.
    /// </summary>
    public sealed class EmptyArguments : Arguments
    {
    }

    public class OperationInfo<TContent>
    {
        readonly TContent m_content;

        public OperationInfo(TContent content)
        {
            m_content = content;
        }

        public TContent Content
        {
            get { return m_content; }
        }
    }

    /// <summary>
    /// TArgs is only a compile-time tag and adds no state. Operation stores the base
    /// OperationInfo&lt;TContent&gt;, so nothing checks that the Arguments passed with an info
    /// match its TArgs.
    /// </summary>
    public sealed class OperationInfo<TContent, TArgs> : OperationInfo<TContent>
        where TArgs : Arguments
    {
        public OperationInfo(TContent content)
            : base(content)
        {
        }
    }

    public sealed class Operation
    {
        readonly OperationInfo<FacadeOperationInfoContent> m_info;

        readonly Arguments m_arguments;

        public Operation(OperationInfo<FacadeOperationInfoContent> info, Arguments arguments)
        {
            m_info = info;
            m_arguments = arguments;
        }

        public OperationInfo<FacadeOperationInfoContent> Info
        {
            get { return m_info; }
        }

        public Arguments Arguments
        {
            get { return m_arguments; }
        }

        /// <summary>
        /// Every Operation reports a weight of 1, so weighting a queue by it splits progress
        /// evenly.
        /// </summary>
        public int ProcessWeight
        {
            get { return 1; }
        }
    }

    public sealed class FacadeOperationInfoContent
    {
        readonly bool m_isMultiDatabaseOperation;

        public FacadeOperationInfoContent(bool isMultiDatabaseOperation)
        {
            m_isMultiDatabaseOperation = isMultiDatabaseOperation;
        }

        public bool IsMultiDatabaseOperation
        {
            get { return m_isMultiDatabaseOperation; }
        }
    }

    /// <summary>
    /// Each entry is a separate instance. MakeSyncScript and MakeMultiSyncScript share the argument
    /// type and the flag, so they differ only by reference, since OperationInfo does not override
    /// Equals.
    /// </summary>
    public static class CommonOperations
    {
        public static readonly OperationInfo<FacadeOperationInfoContent, SourcesArguments> LoadSources = Create<SourcesArguments>(false);
        public static readonly OperationInfo<FacadeOperationInfoContent, ParseScriptArguments> ParseScript = Create<ParseScriptArguments>(false);
        public static readonly OperationInfo<FacadeOperationInfoContent, CompareArguments> Compare = Create<CompareArguments>(false);
        public static readonly OperationInfo<FacadeOperationInfoContent, EmptyArguments> PrepareMapping = Create<EmptyArguments>(false);
        public static readonly OperationInfo<FacadeOperationInfoContent, CompareWithMappingArguments> CompareWithMapping = Create<CompareWithMappingArguments>(false);
        public static readonly OperationInfo<FacadeOperationInfoContent, EmptyArguments> ImpactAnalysis = Create<EmptyArguments>(false);
        public static readonly OperationInfo<FacadeOperationInfoContent, MakeSyncScriptArguments> MakeSyncScript = Create<MakeSyncScriptArguments>(false);
        public static readonly OperationInfo<FacadeOperationInfoContent, EmptyArguments> MakeRollbackScript = Create<EmptyArguments>(false);
        public static readonly OperationInfo<FacadeOperationInfoContent, MultiCompareArguments> MultiCompare = Create<MultiCompareArguments>(false);
        public static readonly OperationInfo<FacadeOperationInfoContent, MakeSyncScriptArguments> MakeMultiSyncScript = Create<MakeSyncScriptArguments>(false);
        /// <summary>
        /// Deploy, DeployScript and MakeBackup are the only entries flagged as multi-database
        /// operations.
        /// </summary>
        public static readonly OperationInfo<FacadeOperationInfoContent, DeployArguments> Deploy = Create<DeployArguments>(true);
        public static readonly OperationInfo<FacadeOperationInfoContent, DeployScriptArguments> DeployScript = Create<DeployScriptArguments>(true);
        public static readonly OperationInfo<FacadeOperationInfoContent, EmptyArguments> MakeBackup = Create<EmptyArguments>(true);
        public static readonly OperationInfo<FacadeOperationInfoContent, NormalizationArguments> Normalization = Create<NormalizationArguments>(false);
        public static readonly OperationInfo<FacadeOperationInfoContent, MakeDDLScriptArguments> MakeDDLScript = Create<MakeDDLScriptArguments>(false);
        public static readonly OperationInfo<FacadeOperationInfoContent, DependModelSearcherArguments> FindModelDependencies = Create<DependModelSearcherArguments>(false);
        public static readonly OperationInfo<FacadeOperationInfoContent, DependPairModelSearcherArguments> FindPairModelDependencies = Create<DependPairModelSearcherArguments>(false);

        /// <summary>
        /// Creates new content for each call, so no two entries share a content object.
        /// </summary>
        static OperationInfo<FacadeOperationInfoContent, T> Create<T>(bool isMultiDatabaseOperation)
            where T : Arguments
        {
            return new OperationInfo<FacadeOperationInfoContent, T>(new FacadeOperationInfoContent(isMultiDatabaseOperation));
        }
    }
}
