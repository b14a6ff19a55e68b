/*
 * Carries paging counts and navigation links as plain settable properties; nothing here derives
 * TotalPages or the links from the other values.
 */
namespace Domain;

public class PaginationInfo
{
    public int AssignedMachinesCount { get; set; }
    public int AllMachinesCount { get; set; }
    public int AllAppsCount { get; set; }
    public int AllDomainsCount { get; set; }
    public int TotalCount { get; set; }
    public string? PreviousPageLink { get; set; }
    public string? NextPageLink { get; set; }
    public int PageSize { get; set; }
    public int CurrentPage { get; set; }
    public int TotalPages { get; set; }
}
