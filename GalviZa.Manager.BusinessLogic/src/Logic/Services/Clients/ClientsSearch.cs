/*
 * Client search criteria: the text to match, plus pagination that defaults to page 1 with 25 items
 * per page.
 */
using GalviZa.Manager.BusinessLogic.Shared.Models;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Clients;

public class ClientsSearch
{
    public string ToMatch { get; set; }
    public Pagination Pagination { get; set; } = new Pagination
    {
        Page = 1,
        PageSize = 25,
    };
}
