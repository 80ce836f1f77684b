/*
 * Plain data holders: a supply list that starts empty, whose items carry description, level and
 * maximum capacity, all as strings.
 */
using System.Collections.Generic;

public class SupplyDetails
{
    public List<SupplyItem> Supplies { get; set; } = new List<SupplyItem>();
}

public class SupplyItem
{
    public string Description { get; set; }
    public string Level { get; set; }
    public string MaxCapacity { get; set; }
}
