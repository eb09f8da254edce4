/*
 * Base for modules that add results to an onion container. Each module has its own options
 * storage, which starts empty. Run pushes a new layer tagged with the module's info and then hands
 * it to Fill, so whatever Fill sets sits above all earlier layers.
 */
using Quest.Schema.Common.Interfaces.OnionMechanism;
using Quest.Schema.Common.Interfaces.Options;
using Quest.Schema.Common.Modules;
using Quest.Schema.Common.OnionMechanism.Layers;
using Quest.Shared;
using Quest.Shared.Processing;

namespace Quest.Schema.Common.OnionMechanism.Modules
{
    public abstract class Module
    {
        readonly ModuleInfo m_info;

        readonly OptionsStorage m_options;

        protected Module(ModuleInfo info, ProviderPlatforms platform)
        {
            m_info = info;
            // Created empty and not read-only, so every option reads as its default until set.
            m_options = new OptionsStorage(platform, false);
        }

        public OptionsStorage Options
        {
            get { return m_options; }
        }

        public void Run(ICallBack callback, OnionContainer container)
        {
            var layer = new Layer(m_info);
            // The layer is on the stack before Fill runs. While Fill reads the container,
            // GetHigherValue sees this layer first, and if Fill throws, the partly filled layer
            // stays until RemoveModule takes it off.
            container.Add(layer);
            Fill(callback, container, layer);
        }

        protected abstract void Fill(ICallBack callback, OnionContainer container, Layer layer);
    }
}
