/*
 * A favouritable item with an id and an asynchronous toggle of its favourite state.
 */
using System.Threading.Tasks;

namespace CyreTro.MediaEndpoint.Support
{
    public interface IFavourite
    {
        string Id { get; }
        Task ToggleFavourited(bool aState);
    }
}
