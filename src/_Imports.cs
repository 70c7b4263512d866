/*
 * Lists namespaces used across the web modules and declares _Imports, a class with a protected
 * Execute method. Nullable annotations are disabled from the directive onward in this file.
 */
using Elvavex.Contents;
using Elvavex.Services;
using Elvavex.Web;
using Elvavex.Web.Models;
using Elvavex.WebModules;
using Elvavex.WebModules.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using System.Security.Claims;
using System.Web;
using Elvavex.Helpers;
using Elvavex.WebModules.Services;
using Microsoft.AspNetCore.Http;
using System.Text.Json;
using Elvavex.WebModules.EventBus;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Primitives;
using Microsoft.Extensions.DependencyInjection;
using Elvavex.Web.Components;
using Elvavex.Web.Components.Editable;

#nullable disable

namespace Elvavex.WebModules
{
    public class _Imports
    {
        /// <summary>
        /// The body is empty, so calling Execute has no effect.
        /// </summary>
        protected void Execute()
        {
        }
    }
}
