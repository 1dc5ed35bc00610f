/*
 * Carries search results as lists of string values grouped by key.
 */
using System.Collections.Generic;

namespace Chronicle.Model.Search;

public class DistinctMultiResponseModel
{
    public Dictionary<string, List<string>> Results { get; set; }
}
