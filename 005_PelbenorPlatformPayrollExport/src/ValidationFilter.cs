/*
 * Static helpers that filter and mark lists of validated entities by their validation results.
 * Categories lists the labels, and a label's index is the filterIdx that ApplyFilter switches on.
 * GetErrorDescriptions supplies the choices for the error filter, including the "(alle feil)"
 * entry that case 2 treats as "any error". SelectValidItems and UnselectAllItems change IsSelected
 * on the items themselves instead of returning a list.
 */
using System.Collections.Generic;
using System.Linq;

namespace Pelbenor.Platform.PayrollExport
{
    internal class ValidationFilter
    {
        public static string[] Categories => new string[] { "Alle", "Kun gyldige", "Alle med feil", "Alle med kun advarsler", "Alle med feil eller advarsler" };

        /// <summary>
        /// Index 2 ("Alle med feil") is the only category that uses the error description filter.
        /// </summary>
        public static bool IsErrorFilterApplicable(int categoryIdx) => categoryIdx == 2;

        public static List<T> ApplyFilter<T>(List<T> list, int filterIdx, string errorFilter) where T : IValidatedEntity
        {
            switch (filterIdx)
            {
                case 0:
                    // Returns the same list instance, not a copy, as does the default case. All
                    // other cases build a new list.
                    return list;
                case 1:
                    // Ok results are ignored, so an item passes only if it has no Error and no
                    // Warning results.
                    return list.Where(x => !x.Validations.Any(v => v.Type == ValidationResultType.Error)
                                        && !x.Validations.Any(v => v.Type == ValidationResultType.Warning)
                                    ).ToList();
                case 2:
                    if (errorFilter == "(alle feil)")
                    {
                        return list.Where(x => x.Validations.Any(y => y.Type == ValidationResultType.Error)).ToList();
                    }
                    // The description match is exact and case-sensitive. A value not found among
                    // the errors yields an empty list.
                    return list.Where(x => x.Validations.Any(v => v.Type == ValidationResultType.Error && v.Description.Equals(errorFilter))).ToList();
                case 3:
                    // An item with warnings but no errors passes. An item with both is excluded.
                    return list.Where(x => x.Validations.Any(y => y.Type == ValidationResultType.Warning)
                                        && !x.Validations.Any(y => y.Type == ValidationResultType.Error)
                                ).ToList();
                case 4:
                    return list.Where(x => x.Validations.Any(y => y.Type == ValidationResultType.Warning)
                                        || x.Validations.Any(y => y.Type == ValidationResultType.Error)
                                ).ToList();
                default:
                    return list;
            }
        }

        public static List<T> HideAlreadyTransferred<T>(List<T> list) where T : IValidatedEntity
        {
            return list.Where(x => !(x.AlreadyTransferred)).ToList();
        }

        /// <summary>
        /// The sentinel "(alle feil)" is always present, even for a null list. For example, two
        /// lines that both fail "Grunnlag mangler" give the set {"(alle feil)", "Grunnlag
        /// mangler"}.
        /// </summary>
        public static HashSet<string> GetErrorDescriptions<T>(List<T> list) where T : IValidatedEntity
        {
            var distinct = new HashSet<string> { "(alle feil)" };
            if (list != null)
            {
                var errors = list.SelectMany(x => x.Validations).Where(v => v.Type == ValidationResultType.Error).ToList();
                foreach (var item in errors)
                {
                    distinct.Add(item.Description);
                }
            }
            return distinct;
        }

        public static void SelectValidItems<T>(List<T> list) where T : IValidatedEntity
        {
            // Items with only warnings are still selected, unlike filter 1 ("Kun gyldige"), which
            // leaves them out.
            list.ForEach(x => x.IsSelected = !(x.Validations.Any(v => v.Type == ValidationResultType.Error)));
        }

        public static void UnselectAllItems<T>(List<T> list) where T : IValidatedEntity
        {
            list.ForEach(x => x.IsSelected = false);
        }
    }
}
