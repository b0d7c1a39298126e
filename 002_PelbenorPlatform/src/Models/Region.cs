/*
 * Declares Region and Responsible as empty classes with no members.
 */
using System.ComponentModel.DataAnnotations;
using Pelbenor.Platform.Models.Statistics;

namespace Pelbenor.Platform.Models
{
    public class Region
    {

    }
    public class Responsible
    {

    }
}
