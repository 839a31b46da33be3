/*
 * An MVC controller carrying the key of the user's pooled login context.
 */
using Microsoft.AspNetCore.Mvc;

namespace Valravia.PELNELIX.MVCExtensions
{
    public class Base : Controller
    {
        public string UserIdentify { get; set; }
    }
}
