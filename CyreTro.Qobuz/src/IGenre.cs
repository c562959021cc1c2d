/*
 * Describes a genre by its numeric id, colour, name and slug.
 */
namespace CyreTro.Qobuz
{
    public interface IGenre
    {
        uint Id { get; set; }

        string Color { get; set; }

        string Name { get; set; }

        string Slug { get; set; }

    }
}
