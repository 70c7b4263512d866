/*
 * Editor for folder fields whose Init always throws NotImplementedException, so any field set up
 * with it fails when the editor is initialized.
 */
using Elvavex.Contents;
using Elvavex.Helpers;
using Elvavex.Persistency;
using Elvavex.Web.Models;
using Elvavex.Web.Services;
using Elvavex.Web.Services.Editable;
using Elvavex.WebModules.Configs;
using System;

namespace Elvavex.WebModules.Editables.Editors
{
    class FolderSelect : ISimpleEditor
    {
        public string RepositoryName { get; set; }  

        public void Init(EditableFieldInfo field)
        {
            throw new NotImplementedException("Folder is not persistable");               
        }
    }
}
