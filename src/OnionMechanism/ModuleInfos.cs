/*
 * Single shared ModuleInfo instances for the built-in module kinds and for directly set values.
 * ModuleService and OnionContainer.RemoveModule compare module infos by reference, so callers pass
 * these very instances; a new ModuleInfo with the same name counts as a different module. Each
 * instance is created once when the class is first used, and every later read gets that same
 * object.
 */
using Quest.Schema.Common.Modules;

namespace Quest.Schema.Common.OnionMechanism
{
    public static class ModuleInfos
    {
        /// <summary>
        /// Layers pushed by OnionContainer.DirectSet carry this module. RemoveModule(DirectSet)
        /// therefore drops the topmost directly set value and every layer pushed after it.
        /// </summary>
        public static readonly ModuleInfo DirectSet = new ModuleInfo("DirectSet");
        public static readonly ModuleInfo SourcesLoader = new ModuleInfo("SourcesLoader");
        public static readonly ModuleInfo ScriptParser = new ModuleInfo("ScriptParser");
        public static readonly ModuleInfo Compare = new ModuleInfo("Compare");
        public static readonly ModuleInfo Compatibility = new ModuleInfo("Compatibility");
        public static readonly ModuleInfo GenerateMapping = new ModuleInfo("GenerateMapping");
        public static readonly ModuleInfo ReCompareWithMapping = new ModuleInfo("ReCompareWithMapping");
        public static readonly ModuleInfo MultiCompare = new ModuleInfo("MultiCompare");
        public static readonly ModuleInfo Synchronizer = new ModuleInfo("Synchronizer");
        public static readonly ModuleInfo MultiSynchronizer = new ModuleInfo("MultiSynchronizer");
        public static readonly ModuleInfo ScriptGenerator = new ModuleInfo("ScriptGenerator");
        public static readonly ModuleInfo Normalization = new ModuleInfo("Normalization");
        public static readonly ModuleInfo DDLActionGenerator = new ModuleInfo("DDLActionGenerator");
        public static readonly ModuleInfo ModelDependsSearcher = new ModuleInfo("ModelDependsSearcher");
        public static readonly ModuleInfo PairModelDependsSearcher = new ModuleInfo("PairModelDependsSearcher");
    }
}
