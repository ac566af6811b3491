using System;
using System.Threading.Tasks;
using CustomersCanvas.Core.Model;
using Newtonsoft.Json.Converters;
using SimplePolygraphy.Code.Serialization.LongTimeStorage;

namespace SimplePolygraphy.Code.StateManagment
{
    /// <summary>
    /// Body of StatesController.Patch, {"tags": value}: sets the state's user tag, the value that the state list and
    /// api/users/{userId}/states/{stateId}/tags read; null removes it.
    /// </summary>
    public class SetStateTagsCommand : IStatePatchCommand
    {
        public object Tags;

        public Task Patch(SpState state)
        {
            if (Tags == null)
                state.Product.Tags.Remove(ModelComponent.UserTagKey);
            else
                state.Product.Tags[ModelComponent.UserTagKey] = Tags;
            return Task.CompletedTask;
        }
    }

    /// <summary>Reads an <see cref="IStatePatchCommand"/> from JSON.</summary>
    public class StatePatchCommandConverter : CustomCreationConverter<IStatePatchCommand>
    {
        public override IStatePatchCommand Create(Type objectType) => new SetStateTagsCommand();
    }
}
