/*
 * Contract that takes a collection of selected object paths and returns another such collection.
 */
using Quest.Schema.Common.Interfaces.Model;

namespace Quest.Schema.Common.Interfaces.Compare
{
    public interface IDependObjectManager
    {
        SelectedObjectCollection GetDependObjects(SelectedObjectCollection selected);
    }
}
