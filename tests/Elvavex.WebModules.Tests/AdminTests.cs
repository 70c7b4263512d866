/*
 * Tests the module editors as an admin uses them: each test renders the modal host on an admin
 * component host, opens dialogs through ModalService, drives them by clicking and typing into
 * their markup, then reloads what was saved to check it. The nested Admin helper holds the host,
 * opens edit dialogs and finds buttons and fields in the topmost dialog, so each test reads as a
 * series of clicks. A dialog opened from inside another is rendered into the same host, which is
 * how the workflow tests reach state configs from a form config.
 */
using IElement = AngleSharp.Dom.IElement;
using Bunit;
using Elvavex.Config;
using Elvavex.Contents;
using Elvavex.Helpers;
using Elvavex.Web.Components;
using Elvavex.Web.Config;
using Elvavex.Web.Models;
using Elvavex.Web.Services;
using Elvavex.WebModules.Configs;
using Elvavex.WebModules.Models;
using Elvavex.WebModules.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Elvavex.WebModules.Tests;

/// <summary>Admin editing: dialogs opened through ModalService and shown by ModalHost, as the CMS does.</summary>
public class AdminTests
{
    // an admin page with its dialog host; Edit opens the edit dialog of an item
    sealed class Admin : IDisposable
    {
        /// <summary>
        /// Admin rendering is turned on, so the dialogs show admin-only controls such as the add
        /// and edit buttons of config lookups.
        /// </summary>
        public readonly ComponentHost Ctx = new(admin: true);
        public readonly IRenderedComponent<ModalHost> Modals;
        /// <summary>
        /// Every dialog opened through ModalService is shown inside this one rendered ModalHost, so
        /// all queries go through Modals.
        /// </summary>
        public Admin() => Modals = Ctx.Render<ModalHost>();
        public ModalService Modal => Ctx.Services.GetRequiredService<ModalService>();
        public void Dispose() => Ctx.Dispose();

        /// <summary>
        /// Runs EditableAsync on the renderer's dispatcher and waits on that task synchronously.
        /// The save callback always answers true, so what gets stored is decided by the dialog's
        /// own validation and saving.
        /// </summary>
        public void Edit(object target, string moduleKey = null, bool forCreate = false)
            => Modals.InvokeAsync(() => Modal.EditableAsync("Edit", null, new EditableContext(target, moduleKey, forCreate), (ok, _) => Task.FromResult(true))).GetAwaiter().GetResult();

        /// <summary>
        /// Takes the last dialog in document order, which the tests treat as the topmost; after
        /// "Add new config" it is the prompt rather than the form config dialog underneath.
        /// </summary>
        public IElement Top => Modals.FindAll(".elvavex-modal").Last();
        /// <summary>
        /// The button text must match exactly, including the Czech labels; when no button matches,
        /// First throws and the test fails.
        /// </summary>
        public void Press(string button) => Top.QuerySelectorAll(".modal-footer button").First(it => it.TextContent == button).Click();
        /// <summary>
        /// For one-input prompts only: types into the first input of the body and confirms with
        /// "OK".
        /// </summary>
        public void Input(string value) { Top.QuerySelector(".modal-body input")!.Input(value); Press("OK"); }
        /// <summary>
        /// Field containers are found by a class built from the lowercased property name, e.g.
        /// "InitialState" becomes ".editable-field-initialstate".
        /// </summary>
        public IElement Field(string name) => Top.QuerySelector(".editable-field-" + name.ToLowerInvariant())!;
    }


    [Fact]
    public async Task Workflow_states_are_set_up_in_dialogs_and_a_posted_form_changes_state_with_mails()
    {
        using var admin = new Admin();
        // The mail config "done-mail" is what the "Done" state later links to, so changing a form
        // to that state sends exactly one mail.
        new MailConfig { SiteName = "base", UUID = "done-mail", To = "shop@example.com", Subject = "Done" }.Save();
        var form = new FormPostedConfig { SiteName = "base", ModuleKey = "contact", SaveForm = true };
        form.Save();

        // the form config's "States" field makes a new state config
        admin.Edit(form, "contact");
        admin.Top.QuerySelector("button[title='Add new config']")!.Click();
        admin.Input("orders");
        // The new config's UUID is the type name joined to the typed module key by a dot, and it
        // is written straight into the form config.
        Assert.Equal("StateConfig.orders", form.StateConfigUUID);
        Assert.NotNull(new StateConfig { SiteName = "base", ModuleKey = "orders" }.AsActual());

        // its states: two added, a duplicate refused, mails of "Done" picked, the initial state chosen
        admin.Top.QuerySelector("button[title='Edit config']")!.Click();
        // Each state is added through the button in the last row of the states editor, which opens
        // a name prompt.
        foreach (var name in new[] { "New", "Done" })
        {
            admin.Top.QuerySelector(".custom-edit-states > div:last-child button")!.Click();
            admin.Input(name);
        }
        admin.Top.QuerySelector(".custom-edit-states > div:last-child button")!.Click();
        // "done" differs from "Done" only in case, yet it is refused as a duplicate, so names are
        // compared without regard to case; "Zrušit" then closes the prompt.
        admin.Input("done");
        Assert.Contains("State done already exist.", admin.Top.TextContent);
        admin.Press("Zrušit");
        // The second list editor belongs to "Done", the second state; ticking its checkbox links
        // it to the only mail config.
        admin.Top.QuerySelectorAll(".custom-edit-listeditors")[1].QuerySelector("input[type=checkbox]")!.Change(true);
        admin.Field("InitialState").QuerySelector("select")!.Change("New");
        // The first "Uložit" saves the state config dialog, the second saves the form config
        // dialog underneath it.
        admin.Press("Uložit");
        admin.Press("Uložit");

        var states = new StateConfig { SiteName = "base", ModuleKey = "orders" }.AsActual();
        Assert.Equal("New", states.InitialState);
        Assert.Equal(new[] { "New", "Done" }, states.States.Select(it => it.Name));
        Assert.Equal(new[] { "done-mail" }, states.States[1].MailConfigsUUIDs);
        Assert.Equal("StateConfig.orders", new FormPostedConfig { SiteName = "base", ModuleKey = "contact" }.AsActual().StateConfigUUID);

        // a posted form gets the initial state, then the admin moves it to "Done" and sends the mails
        var posted = new FormPosted { Name = "Jan" };
        // SaveNew runs on the dispatcher like the dialogs do. The form gets the initial state
        // "New", which has no mails, so no mail is sent yet.
        await admin.Modals.InvokeAsync(() => admin.Ctx.Services.GetRequiredService<StateService>().SaveNew(posted, states));
        Assert.Equal("New", new FormPosted { UUID = posted.UUID }.AsActual()?.State);
        Assert.Empty(TestHost.Mails());
        admin.Edit(posted, "contact");
        admin.Field("State").QuerySelector("select")!.Change("Done");
        // Choosing a state that has mail configs asks whether to send them; "Ano" both changes the
        // state and sends the mail.
        Assert.Contains("Chcete zaslat e-maily pro stav?", admin.Top.TextContent);
        admin.Press("Ano");
        Assert.Equal("Done", new FormPosted { UUID = posted.UUID }.AsActual()?.State);
        Assert.Single(TestHost.Mails());
    }

    [Fact]
    public void State_editors_retitle_and_delete_states_pick_a_config_and_change_state_without_mails()
    {
        using var admin = new Admin();
        new MailConfig { SiteName = "base", UUID = "m", To = "shop@example.com" }.Save();
        var states = new StateConfig { SiteName = "base", ModuleKey = "orders", InitialState = "new", States = [new() { Name = "new" }, new() { Name = "done", MailConfigsUUIDs = ["m"] }, new() { Name = "old" }] };
        states.Save();
        // A second state config is saved so the form config's lookup below has more than one
        // option.
        new StateConfig { SiteName = "base", ModuleKey = "other" }.Save();

        admin.Edit(states.AsActual());
        admin.Top.QuerySelectorAll(".state-title input")[0].Change("Nový");
        // Index 2 is the third state, "old"; after confirming, only "new" and "done" are saved and
        // their order stays the same.
        admin.Top.QuerySelectorAll(".state-delete button")[2].Click();
        admin.Press("Ano");
        admin.Press("Uložit");
        var saved = states.AsActual();
        Assert.Equal(new[] { "new:Nový", "done:" }, saved.States.Select(it => it.Name + ":" + it.Title));

        // a form config picks an existing state config
        var form = new FormPostedConfig { SiteName = "base", ModuleKey = "contact" };
        form.Save();
        admin.Edit(form);
        // The field's class is "statesconfig", not the property name StateConfigUUID, so Field()
        // cannot be used here.
        admin.Top.QuerySelector(".editable-field-statesconfig select")!.Change("StateConfig.orders");
        admin.Press("Uložit");
        Assert.Equal("StateConfig.orders", form.AsActual().StateConfigUUID);

        // a state without mails changes at once; a confirm answered No changes it without mails
        var posted = new FormPosted { Name = "Jan", State = "new" };
        posted.Save();
        admin.Edit(posted, "contact");
        // Picking the state the item already has opens no confirm.
        admin.Field("State").QuerySelector("select")!.Change("new");
        Assert.Empty(admin.Modals.FindAll(".elvavex-modal-confirm"));
        admin.Field("State").QuerySelector("select")!.Change("done");
        // "Ne" still changes the state but skips the mails.
        admin.Press("Ne");
        Assert.Equal("done", posted.AsActual().State);
        Assert.Empty(TestHost.Mails());
    }

    [Fact]
    public void Module_config_dialog_edits_fields_lookups_and_sort_order()
    {
        using var admin = new Admin();
        new Repository("base") { DisplayName = "Hlavní" }.Save();
        new GalleryConfig { SiteName = "base", ModuleKey = "photos" }.Save();
        var config = new ArticleConfig { SiteName = "base", ModuleKey = "news" };
        config.Save();

        admin.Edit(config, "news");
        // An existing config keeps its module key: the input is read-only, while a new config's
        // input is not (see the create test below).
        Assert.True(admin.Field("ModuleKey").QuerySelector("input")!.HasAttribute("readonly"));
        Assert.Contains(admin.Field("ParentConfig").QuerySelectorAll("option"), it => it.GetAttribute("value") == "GalleryConfig.photos");
        admin.Field("ParentConfig").QuerySelector("select")!.Change("GalleryConfig.photos");
        // Repository choices show "DisplayName (key)" and keep the key as the value, so typing
        // "base" stores the key.
        Assert.Contains(admin.Field("RepositoryName").QuerySelectorAll("datalist option"), it => it.TextContent == "Hlavní (base)" && it.GetAttribute("value") == "base");
        admin.Field("RepositoryName").QuerySelector("input")!.Change("base");
        Assert.NotNull(admin.Field("ContentComponent").QuerySelector("select"));
        // A new sort order row is added and set to Title; the saved list must end up as that one
        // ascending order.
        admin.Top.QuerySelector("button[title='Add order']")!.Click();
        admin.Top.QuerySelectorAll(".list-order select")[1].Change("Title");
        admin.Top.QuerySelectorAll(".list-order button")[0].Click();
        // The text "5" must be stored as the integer PageSize 5.
        admin.Field("PageSize").QuerySelector("input")!.Change("5");
        admin.Press("Uložit");

        var saved = config.AsActual();
        Assert.Equal(("GalleryConfig.photos", "base", 5), (saved.ParentConfig, saved.RepositoryName, saved.PageSize));
        Assert.Equal(new[] { "Title:True" }, saved.Orders.Select(it => it.Property + ":" + it.Ascending));
    }

    [Fact]
    public void Module_config_fields_follow_the_config_type_and_a_new_config_needs_a_key()
    {
        using var admin = new Admin();
        // Reads the editable's field names straight from EditableService, without opening a
        // dialog.
        string[] fields(object config) => admin.Ctx.Services.GetRequiredService<EditableService>().GetEditable(config)
            .GetFields(new EditableContext(config, null)).Select(it => it.Name).ToArray();

        Assert.DoesNotContain("HasDetail", fields(new BannerConfig()));
        Assert.Contains("HasDetail", fields(new GalleryConfig()));
        Assert.Equal(new[] { "ModuleKey", "SiteName", "InitialState", "States" }, fields(new StateConfig()));
        var form = fields(new FormPostedConfig());
        Assert.True(form.Contains("StateConfigUUID") && form.Contains("MailConfigsUUIDs") && !form.Contains("PageSize"));
        Assert.Contains("ClassName", fields(new PopupConfig()));
        // A FrontRequestInfoService with no state set has no request and no admin flags; the popup
        // editable built with it gives only the content fields listed here.
        var forVisitor = new PopupConfigEditable(new FrontRequestInfoService()).GetFields(new EditableContext(new PopupConfig(), null));
        Assert.Equal(new[] { "Text", "FromDate", "ToDate", "CookieHours", "Title", "Image", "Link" }, forVisitor.Select(it => it.Name));

        // Each config type opened for creation must render without any error message before
        // anything is typed; the dialog is then cancelled.
        foreach (var config in new IModuleConfig[] { new ArticleConfig(), new BannerConfig(), new FormPostedConfig(), new GalleryConfig(), new MenuConfig(), new PopupConfig(), new StateConfig(), new TreeConfig() })
        {
            config.SiteName = "base";
            admin.Edit(config, forCreate: true);
            Assert.Empty(admin.Top.QuerySelectorAll(".alert-danger, .invalid-feedback"));
            admin.Press("Zrušit");
        }

        // a menu config offers the site's layouts
        new Elvavex.Web.Models.Layout(new Elvavex.Sites.Site("base"), "wide").Save();
        admin.Edit(new MenuConfig { SiteName = "base", ModuleKey = "top" });
        Assert.Contains(admin.Field("NewPageLayout").QuerySelectorAll("datalist option"), it => it.GetAttribute("value") == "wide");
        admin.Press("Zrušit");

        // a new config without a key is refused
        var added = new GalleryConfig { SiteName = "base" };
        admin.Edit(added, forCreate: true);
        Assert.False(admin.Field("ModuleKey").QuerySelector("input")!.HasAttribute("readonly"));
        admin.Press("Uložit");
        // Saving without a module key keeps the dialog open with this message; after a key is
        // entered, saving closes it and sets the UUID from type and key.
        Assert.Contains("Název modulu musí být zadán", admin.Top.TextContent);
        admin.Field("ModuleKey").QuerySelector("input")!.Change("gallery");
        admin.Press("Uložit");
        Assert.Empty(admin.Modals.FindAll(".elvavex-modal"));
        Assert.Equal("GalleryConfig.gallery", added.UUID);
    }

    [Fact]
    public void Content_dialog_edits_an_article_and_each_content_type_names_its_item_in_the_delete_confirm()
    {
        using var admin = new Admin();
        var article = new Article { Title = "Old" };
        article.Save();
        admin.Edit(article);
        admin.Field("Title").QuerySelector("input")!.Change("Nový článek");
        // Passing false to Change sets the Published checkbox to unchecked.
        admin.Field("Published").QuerySelector("input")!.Change(false);
        admin.Press("Uložit");
        Assert.Equal(("Nový článek", false), (article.AsActual().Title, article.AsActual().Published));

        var editables = admin.Ctx.Services.GetRequiredService<EditableService>();
        // Every content type opened in a dialog must show at least one field and no error message.
        foreach (var item in new ContentBase[] { new Banner(), new Document(), new FormPosted(), new GalleryImage(), new Menu(), new Parameter(), new ParameterValue() })
        {
            admin.Edit(item, "m");
            Assert.Empty(admin.Top.QuerySelectorAll(".alert-danger, .invalid-feedback"));
            Assert.NotEmpty(admin.Top.QuerySelectorAll(".editable-field"));
            admin.Press("Zrušit");
        }
        // The delete confirm text comes from the editable's options, built from a context on the
        // item.
        string confirm(ContentBase item) => editables.GetEditable(item).GetOptions(new EditableContext(item, null)).GetDeleteConfirm(new EditableContext(item, null));
        Assert.Equal("Opravdu chcete odstranit článek 'Nový článek'?", confirm(article));
        // Each type names its item by its own property. A gallery image uses its file name without
        // folder or extension ("sunset"), and a posted form shows name and e-mail after "od".
        foreach (var (item, named) in new (ContentBase, string)[] { (new Banner { Name = "Top" }, "'Top'"), (new Document { FileName = "a.pdf" }, "'a.pdf'"),
            (new GalleryImage { Image = "/photos/sunset.jpg" }, "'sunset'"), (new Menu { Title = "Domů" }, "'Domů'"), (new Parameter { Title = "Barva" }, "'Barva'"),
            (new ParameterValue { Value = "modrá" }, "'modrá'"), (new Tree { Title = "Obuv" }, "'Obuv'"), (new FormPosted { Name = "Jan", Email = "j@x.cz" }, "od 'Jan (j@x.cz)'") })
            Assert.Contains(named, confirm(item));
    }

    [Fact]
    public void Deleting_a_document_removes_its_file_and_then_empty_folder()
    {
        using var admin = new Admin();
        // The document files are created under the host's web root, in docs/a.
        var folder = Directory.CreateDirectory(Path.Combine(admin.Ctx.Host.WebRoot, "docs", "a")).FullName;
        File.WriteAllText(Path.Combine(folder, "a.pdf"), "%PDF");
        File.WriteAllText(Path.Combine(folder, "b.pdf"), "%PDF");
        var a = new Document { Repository = "base", FileName = Path.Combine(folder, "a.pdf") };
        var b = new Document { Repository = "base", FileName = Path.Combine(folder, "b.pdf") };
        a.Save(); b.Save();

        // deleted as the item's delete button does, the editable's own step runs
        a.Delete();
        Assert.Equal(new[] { "b.pdf" }, Directory.GetFiles(folder).Select(Path.GetFileName));
        b.Delete();
        Assert.False(Directory.Exists(folder));
    }

    [Fact]
    public void Category_parent_lookup_offers_no_category_of_its_own_subtree_and_a_title_is_required()
    {
        using var admin = new Admin();
        var root = new Tree { Title = "Root" }; root.Save();
        var child = new Tree { Title = "Child", ParentTreeUUID = root.UUID }; child.Save();
        new Tree { Title = "Grandchild", ParentTreeUUID = child.UUID }.Save();
        var other = new Tree { Title = "Other" }; other.Save();
        // The site's tree views are set up before the category dialog is opened.
        Example.SiteSetup.CreateTreeViews(admin.Ctx.Services);

        admin.Edit(child);
        var offered = admin.Field("ParentTreeUUID").QuerySelectorAll("option").Select(it => it.TextContent).ToArray();
        // The category itself and its grandchild are left out of the parent choices, so no
        // category can move under its own subtree; the leading empty option stands for no parent.
        Assert.Equal(new[] { "", "Other", "Root" }, offered);
        admin.Field("ParentTreeUUID").QuerySelector("select")!.Change(other.UUID);
        admin.Field("Title").QuerySelector("input")!.Change("");
        admin.Press("Uložit");
        // The failed save keeps the old parent, so nothing is stored while validation fails.
        Assert.Contains("Titulek kategorie je povinný", admin.Top.TextContent);
        Assert.Equal(root.UUID, child.AsActual().ParentTreeUUID);
        admin.Field("Title").QuerySelector("input")!.Change("Child");
        admin.Press("Uložit");
        Assert.Equal(other.UUID, child.AsActual().ParentTreeUUID);
    }

    [Fact]
    public void Parameter_fields_follow_create_and_type_and_a_value_picks_its_parameter_by_title()
    {
        using var admin = new Admin();
        var editables = admin.Ctx.Services.GetRequiredService<EditableService>();
        string[] fields(Parameter p, bool create) => editables.GetEditable(p).GetFields(new EditableContext(p, null, create)).Select(it => it.Name).ToArray();
        // On create every field is offered; for an existing parameter the list depends on its
        // type: Selection has no Unit, and Number keeps Unit right after Title and Type.
        Assert.Equal(new[] { "Title", "UserKey", "Type", "Unit", "Values", "FiltrationType", "ShowInDetail", "Sequence", "Published" }, fields(new Parameter(), true));
        Assert.DoesNotContain("Unit", fields(new Parameter { TypeEnumValue = ParameterType.Selection }, false));
        Assert.Equal(new[] { "Title", "Type", "Unit" }, fields(new Parameter { TypeEnumValue = ParameterType.Number }, false).Take(3));

        var color = new Parameter { Title = "Barva" };
        color.Save();
        admin.Edit(new Parameter(), forCreate: true);
        admin.Press("Uložit");
        // An untitled parameter is refused with this message and the dialog stays open until it is
        // cancelled.
        Assert.Contains("Titulek parametru je povinný", admin.Top.TextContent);
        admin.Press("Zrušit");

        var value = new ParameterValue { ParameterUUID = color.UUID, Value = "modrá" };
        value.Save();
        admin.Edit(value);
        // The value's parameter lookup lists parameters by title; only "Barva" exists here.
        Assert.Equal(new[] { "Barva" }, admin.Field("ParameterUUID").QuerySelectorAll("option").Select(it => it.TextContent));
        admin.Field("Value").QuerySelector("input")!.Change("zelená");
        admin.Press("Uložit");
        Assert.Equal("zelená", value.AsActual().Value);
    }
}
