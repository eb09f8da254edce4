/*
 * Wraps a model with a Divisor and a settable template string for viewing; the model can be a
 * single one, a source and target pair, or a group of pairs. ModelViewManager holds the shared
 * state, and the three sealed classes only fix the model type and where the Divisor comes from.
 * ViewTemplates carries one template for single models and one for pair models, and
 * SchemaViewerService holds the default set.
 */
using Quest.Schema.Common.Interfaces.Base;
using Quest.Schema.Common.Interfaces.Model;
using Quest.Schema.Common.Interfaces.Model.Pair.Multi;
using Quest.Schema.Common.Interfaces.Model.Pair.Single;
using Quest.Shared;

namespace Quest.Schema.Common.Interfaces.Viewer
{
    public interface IModelViewManager<T>
    {
        T Model { get; }

        Divisor Divisor { get; }

        string Template { get; }
    }

    public interface ISingleModelViewManager : IModelViewManager<ISingleModel>
    {
    }

    public interface ISinglePairModelViewManager : IModelViewManager<ISinglePairModel>
    {
    }

    public interface IMultiPairModelViewManager : IModelViewManager<IMultiPairModel>
    {
    }

    /// <summary>
    /// Model and Divisor are fixed at construction. Template starts null and is the only member
    /// that can change afterwards.
    /// </summary>
    public abstract class ModelViewManager<T> : IModelViewManager<T>
    {
        readonly T m_model;

        readonly Divisor m_divisor;

        string m_template;

        protected ModelViewManager(T model, Divisor divisor)
        {
            m_model = model;
            m_divisor = divisor;
        }

        public T Model
        {
            get { return m_model; }
        }

        public Divisor Divisor
        {
            get { return m_divisor; }
        }

        public string Template
        {
            get { return m_template; }
            set { m_template = value; }
        }
    }

    public sealed class SingleModelViewManager : ModelViewManager<ISingleModel>, ISingleModelViewManager
    {
        /// <summary>
        /// Takes the Divisor from the model itself, so a null model throws before the base
        /// constructor runs. The platform is not used.
        /// </summary>
        public SingleModelViewManager(ISingleModel model, ProviderPlatforms platform)
            : base(model, model.Divisor)
        {
        }
    }

    public sealed class SinglePairModelViewManager : ModelViewManager<ISinglePairModel>, ISinglePairModelViewManager
    {
        /// <summary>
        /// Here the caller supplies the Divisor instead of it coming from the pair's models. The
        /// platform is not used.
        /// </summary>
        public SinglePairModelViewManager(ISinglePairModel model, ProviderPlatforms platform, Divisor divisor)
            : base(model, divisor)
        {
        }
    }

    public sealed class MultiPairModelViewManager : ModelViewManager<IMultiPairModel>, IMultiPairModelViewManager
    {
        public MultiPairModelViewManager(IMultiPairModel model, ProviderPlatforms platform, Divisor divisor)
            : base(model, divisor)
        {
        }
    }

    public sealed class ViewTemplates
    {
        readonly string m_model;

        readonly string m_pairModel;

        public ViewTemplates(string model, string pairModel)
        {
            m_model = model;
            m_pairModel = pairModel;
        }

        public string Model
        {
            get { return m_model; }
        }

        public string PairModel
        {
            get { return m_pairModel; }
        }
    }

    /// <summary>
    /// Only holds the default templates; nothing here copies them into a manager's Template.
    /// </summary>
    public sealed class SchemaViewerService
    {
        readonly ViewTemplates m_defaultTemplates;

        public SchemaViewerService(ViewTemplates defaultTemplates)
        {
            m_defaultTemplates = defaultTemplates;
        }

        public ViewTemplates DefaultTemplates
        {
            get { return m_defaultTemplates; }
        }
    }
}
