/*
 * Renders a contact form component and posts it through the FormPostedContentBase base.
 * SetParametersAsync turns the page item's ModuleKey into a FormPostedConfig Model before the base
 * sees the parameters. The render shows the base's post message with a close button, then an
 * EditForm bound to the base's FormModel with name, e-mail, phone and text fields. The phone field
 * has its own change handler, which sets the shared ValidationStatus; the render reads it to mark
 * the field invalid. submit repeats that check and then hands the EditContext to the base's
 * submitForm.
 */
using System.Linq.Expressions;
using Elvavex.Helpers;
using Elvavex.WebModules.Configs;
using Elvavex.WebModules.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Elvavex.WebModules.Components;

/// <summary>
/// Kontaktní formulář: jméno, e-mail, telefon a text. Telefon se kontroluje před odesláním, po
/// odeslání se zobrazí zpráva z konfigurace s tlačítkem pro zavření.
/// </summary>
public class DevForm : FormPostedContentBase<FormPosted>
{
    /// <summary>
    /// Klíč modulu z položky stránky; podle něj a webu se načte konfigurace formuláře.
    /// </summary>
    [Parameter]
    public string ModuleKey { get; set; }

    /// <summary>
    /// The config is loaded only when a non-empty ModuleKey differs from the current Model's. For
    /// example, a first render with ModuleKey "contact" and Model null loads it, while later
    /// renders with "contact" skip the lookup.
    /// </summary>
    public override Task SetParametersAsync(ParameterView parameters)
    {
        // The page item passes only ModuleKey, so the config is loaded here, before the base uses
        // Model. A Model passed as a parameter is kept.
        if (parameters.TryGetValue<string>(nameof(ModuleKey), out var moduleKey)
            && !string.IsNullOrEmpty(moduleKey)
            && Model?.ModuleKey != moduleKey
            && !parameters.TryGetValue<FormPostedConfig>(nameof(Model), out _))
        {
            // When AsActual yields null, a new config is used instead, carrying the site's
            // repository, so Model is never null after this branch.
            Model = new FormPostedConfig { ModuleKey = moduleKey, SiteName = site.FullName }.AsActual()
                ?? new FormPostedConfig { ModuleKey = moduleKey, SiteName = site.FullName, RepositoryName = site.Repository };
            // A config without MenuTitle gets the fixed title "Formulář".
            menuTitle = Model.MenuTitle ?? "Formulář";
        }

        return base.SetParametersAsync(parameters);
    }

    protected override Task editConfig()
    {
        return editPersistable(Model, "Edit config", true);
    }

    /// <summary>
    /// The caller's allowEditConfig is ignored and true is passed, so the component menu always
    /// offers config editing.
    /// </summary>
    public override RenderFragment ComponentMenu(bool allowEditConfig, RenderFragment content) => base.ComponentMenu(true, content);

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.AddContent(0, RenderContent<FormPostedConfig>(Model, renderComponent(), null));
    }

    /// <summary>
    /// Each keystroke-level change both stores the phone and recomputes ValidationStatus, which the
    /// render reads for the "invalid" class and message.
    /// </summary>
    private async Task phoneChanged(string value)
    {
        FormModel.Phone = value;
        await setValidationStatus(phoneValidator(value, false));
    }

    private async Task submit(EditContext context)
    {
        // The phone is checked again right before posting, so the base validation sees the
        // current value.
        await setValidationStatus(phoneValidator(FormModel.Phone, false));
        // Posting itself, and what sets PostMessage, PostOk and IsPosting, is left to the base's
        // submitForm.
        await submitForm(context);
    }

    protected virtual RenderFragment<FormPostedConfig> renderComponent() => (model) => (__builder2) =>
    {
        __builder2.OpenElement(1, "div");
        __builder2.AddAttribute(2, "class", "form-posted");

        // The message block appears only while PostMessage is non-empty; PostOk picks the
        // "success" or "error" class.
        if (!string.IsNullOrEmpty(PostMessage))
        {
            __builder2.OpenElement(3, "div");
            __builder2.AddAttribute(4, "class", "form-message " + (PostOk ? "success" : "error"));
            __builder2.OpenElement(5, "div");
            __builder2.AddAttribute(6, "class", "form-message-text");
            __builder2.AddContent(7, PostMessage);
            __builder2.CloseElement();
            __builder2.OpenElement(8, "button");
            __builder2.AddAttribute(9, "type", "button");
            __builder2.AddAttribute(10, "class", "form-message-close");
            // The close button calls the base's closeMessage.
            __builder2.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, closeMessage));
            __builder2.AddContent(12, Label("form_close", "Zavřít"));
            __builder2.CloseElement();
            __builder2.CloseElement();
        }

        // Without a FormModel no form is rendered, only the outer div and any message.
        if (FormModel != null)
        {
            __builder2.OpenComponent<EditForm>(13);
            __builder2.AddComponentParameter(14, "Model", FormModel);
            // OnSubmit, not OnValidSubmit, is wired, so submit runs on every submit and the
            // EditForm does not validate first; the phone check therefore happens inside submit.
            __builder2.AddComponentParameter(15, "OnSubmit", EventCallback.Factory.Create<EditContext>(this, submit));
            __builder2.AddComponentParameter(16, "ChildContent", (RenderFragment<EditContext>)(context => __builder3 =>
            {
                // Name and e-mail share renderText; each lambda pair writes to and identifies its
                // own FormModel property.
                __builder3.AddContent(18, renderText("name", "form_name", "Jméno", FormModel.Name, v => FormModel.Name = v, () => FormModel.Name, "text"));
                __builder3.AddContent(19, renderText("email", "form_email", "E-mail", FormModel.Email, v => FormModel.Email = v, () => FormModel.Email, "email"));

                __builder3.OpenElement(20, "div");
                __builder3.AddAttribute(21, "class", "form-group form-phone " + (ValidationStatus == ValidationStatus.Error ? "invalid" : ""));
                __builder3.OpenElement(22, "label");
                __builder3.AddContent(23, Label("form_phone", "Telefon"));
                __builder3.CloseElement();
                __builder3.OpenComponent<InputText>(24);
                __builder3.AddComponentParameter(25, "Value", FormModel.Phone);
                // Unlike the other fields, the phone routes changes through phoneChanged so
                // validation follows every change.
                __builder3.AddComponentParameter(26, "ValueChanged", EventCallback.Factory.Create<string>(this, phoneChanged));
                __builder3.AddComponentParameter(27, "ValueExpression", (Expression<Func<string>>)(() => FormModel.Phone));
                __builder3.AddAttribute(28, "type", "tel");
                __builder3.AddAttribute(29, "class", "form-control");
                __builder3.CloseComponent();
                if (ValidationStatus == ValidationStatus.Error)
                {
                    __builder3.OpenElement(30, "div");
                    __builder3.AddAttribute(31, "class", "validation-message");
                    __builder3.AddContent(32, Label("form_phone-invalid", "Zadejte platné telefonní číslo."));
                    __builder3.CloseElement();
                }
                __builder3.CloseElement();

                __builder3.OpenElement(33, "div");
                __builder3.AddAttribute(34, "class", "form-group form-text");
                __builder3.OpenElement(35, "label");
                __builder3.AddContent(36, Label("form_text", "Zpráva"));
                __builder3.CloseElement();
                __builder3.OpenComponent<InputTextArea>(37);
                __builder3.AddComponentParameter(38, "Value", FormModel.Text);
                __builder3.AddComponentParameter(39, "ValueChanged", EventCallback.Factory.Create<string>(this, v => FormModel.Text = v));
                __builder3.AddComponentParameter(40, "ValueExpression", (Expression<Func<string>>)(() => FormModel.Text));
                __builder3.AddAttribute(41, "class", "form-control");
                __builder3.CloseComponent();
                __builder3.CloseElement();

                __builder3.OpenElement(42, "div");
                __builder3.AddAttribute(43, "class", "form-submit");
                __builder3.OpenElement(44, "button");
                __builder3.AddAttribute(45, "type", "submit");
                __builder3.AddAttribute(46, "class", "btn btn-primary");
                // The button is disabled while IsPosting is true, blocking a second submit during
                // a post.
                __builder3.AddAttribute(47, "disabled", IsPosting);
                __builder3.AddContent(48, Label("form_send", "Odeslat"));
                __builder3.CloseElement();
                __builder3.CloseElement();
            }));
            // The reference capture comes after all component parameters, as the render tree
            // requires, and keeps the EditForm in editForm.
            __builder2.AddComponentReferenceCapture(17, it => editForm = (EditForm)it);
            __builder2.CloseComponent();
        }

        __builder2.CloseElement();
    };

    /// <summary>
    /// The frame sequence numbers are fixed inside this fragment, so every call renders its own
    /// group; name yields the CSS class, e.g. "form-email" for the e-mail field.
    /// </summary>
    protected virtual RenderFragment renderText(string name, string labelKey, string labelText, string value, Action<string> setValue, Expression<Func<string>> valueExpression, string type) => (__builder2) =>
    {
        __builder2.OpenElement(49, "div");
        __builder2.AddAttribute(50, "class", "form-group form-" + name);
        __builder2.OpenElement(51, "label");
        __builder2.AddContent(52, Label(labelKey, labelText));
        __builder2.CloseElement();
        __builder2.OpenComponent<InputText>(53);
        __builder2.AddComponentParameter(54, "Value", value);
        __builder2.AddComponentParameter(55, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
        __builder2.AddComponentParameter(56, "ValueExpression", valueExpression);
        __builder2.AddAttribute(57, "type", type);
        __builder2.AddAttribute(58, "class", "form-control");
        __builder2.CloseComponent();
        __builder2.CloseElement();
    };
}
