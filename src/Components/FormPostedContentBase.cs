/*
 * Provides the shared behaviour of a Blazor form that posts a FormPosted model. The form creates
 * the model from the service environment, validates it, optionally stores it and sends configured
 * mails, then shows a message or redirects. SetParametersAsync must run before submitForm, because
 * it creates FormModel, checks the repository schema and resolves stateConfig. submitForm is the
 * main path, while createModel, validate and sendMails are virtual hooks that a derived form can
 * override. IsPosting, PostMessage and PostOk are the state the markup reads, and closeMessage
 * finishes a post that left a message open.
 */
using Elvavex.Contents;
using Elvavex.Extensions.Web.Models;
using Elvavex.Helpers;
using Elvavex.Services;
using Elvavex.Web;
using Elvavex.Web.Components;
using Elvavex.Web.Config;
using Elvavex.Web.Services;
using Elvavex.WebModules.Configs;
using Elvavex.WebModules.Models;
using Elvavex.WebModules.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.JSInterop;
using System.Data;
using System.Text.RegularExpressions;

namespace Elvavex.WebModules.Components
{
    public abstract class FormPostedContentBase<TFormModel> : FrontComponentBase, IDevComponentContent<FormPostedConfig> where TFormModel : FormPosted
    {
        [Parameter]
        public FormPostedConfig Model { get; set; }

        [Parameter]
        public string FillFormDataId { get; set; }

        /// <summary>
        /// Prefix for the service key in createModel; with the default "base" the lookup key
        /// becomes "base.FormPosted".
        /// </summary>
        protected string RepositoryName { get; set; } = "base";
        protected TFormModel FormModel { get; set; }

        [Inject]
        protected NavigationManager NavManager { get; set; }

        [Inject]
        protected MessageService messageService { get; set; }

        [Inject]
        protected StateService stateService { get; set; }

        [Inject]
        protected RepositoryService repositoryService { get; set; }

        [Inject]
        protected IJSRuntime jSRuntime { get; set; }

        protected bool IsPosting { get; set; } = false;
        /// <summary>
        /// Set through setValidationStatus; the default validate passes only when this equals
        /// Success, so a form that never sets it never submits.
        /// </summary>
        protected ValidationStatus ValidationStatus { get; set; }

        protected string PostMessage { get; set; }
        protected bool PostOk { get; set; }
        /// <summary>
        /// Accepts an optional "+420" prefix, then nine digits in groups of three with optional
        /// single spaces, the first digit not zero; "123 456 789" and "123456789" match, "023 456
        /// 789" does not.
        /// </summary>
        protected Regex phoneRegex = new Regex(@"^(\+420)? ?[1-9][0-9]{2} ?[0-9]{3} ?[0-9]{3}$");
        /// <summary>
        /// Five digits with an optional space after the third, as in "123 45" or "12345".
        /// </summary>
        protected Regex postcodeRegex = new Regex(@"^\d{3} ?\d{2}$");
        protected EditForm editForm = null;


        protected StateConfig stateConfig { get; set; }
        protected virtual TFormModel createModel()
        {
            // The result is cast, so a registered content that is not a TFormModel throws
            // InvalidCastException here.
            return (TFormModel)Environment.GetService<ContentBase>(RepositoryName + ".FormPosted", false);
        }

        protected virtual async Task setValidationStatus(ValidationStatus status)
        {
            ValidationStatus = status;
            // InvokeAsync runs the re-render on the renderer's dispatcher even when this is
            // awaited from another context.
            await InvokeAsync(StateHasChanged);
        }

        protected virtual Task<bool> validate(EditContext context)
        {
            return Task.FromResult(ValidationStatus == ValidationStatus.Success);
        }



        protected virtual ValidationStatus phoneValidator(string value, bool required)
        {
            return regexValidator(value, required, phoneRegex);
        }


        protected virtual ValidationStatus postCodeValidator(string value, bool required)
        {
            return regexValidator(value, required, postcodeRegex);
        }
        protected virtual ValidationStatus regexValidator(string value, bool required, Regex regex)
        {
            // Empty input is judged only by required: a missing optional value passes and a
            // missing required one fails; the pattern is tested only on non-empty text.
            if (string.IsNullOrEmpty(value)) return required ? ValidationStatus.Error : ValidationStatus.Success;
            return regex.IsMatch(value) ? ValidationStatus.Success : ValidationStatus.Error;
        }

        public override async Task SetParametersAsync(ParameterView parameters)
        {
            await base.SetParametersAsync(parameters);
            // ??= keeps the same model across later parameter updates, so user input survives
            // re-rendering.
            FormModel ??= createModel();
            // With SaveForm set, the repository schema for TFormModel is checked before any submit
            // tries to save into it.
            if (Model != null && Model.SaveForm) repositoryService.CheckSchema<TFormModel>(Model.RepositoryName, true);

            // Model must implement IStateConfigReference or the cast throws; a null result makes
            // submitForm fall back to the model's own Save.
            if(Model != null) stateConfig = ((IStateConfigReference)Model).GetStateConfig(Model.SiteName);
        }

        protected virtual async Task submitForm(EditContext context)
        {
            // The flag is set and rendered first so the UI can show the posting state while the
            // awaits below run.
            IsPosting = true;
            await InvokeAsync(StateHasChanged);

            try
            {
                // Only an empty Url is filled, so a value set earlier is kept.
                if(string.IsNullOrEmpty(FormModel.Url)) FormModel.Url = frontRequestInfoService.GetRawUrl();

                if (!await validate(context))
                {

                    // Returning here still runs finally, which clears IsPosting; PostMessage keeps
                    // its previous value.
                    return;
                }
                if(Model.SaveForm)
                {

                    FormModel.Repository = Model.RepositoryName;
                    FormModel.FolderName = Model.FolderName;

                    // With a state config the model is stored as a new item through stateService;
                    // otherwise the model saves itself.
                    if(stateConfig != null)
                    {
                        await stateService.SaveNew(FormModel, stateConfig);
                    }
                    else
                    {
                        FormModel.Save();
                    }
                }
                // Each UUID becomes a MailConfig for the site and is resolved by AsActual;
                // unresolved ones drop out, and a null UUID list yields null, so no mail is sent.
                List<MailConfig> mails = Model.MailConfigsUUIDs?.Select(it => new MailConfig { UUID = it, SiteName = Model.SiteName }.AsActual<MailConfig>()).Where(it => it != null).ToList();
                if (mails?.Any() == true) await sendMails(mails);

                if (Model.ResetForm) FormModel = createModel();
                PostMessage = Model.ClientMessage;
                PostOk = true;
                // A redirect with full reload happens here only when there is no client message;
                // otherwise closeMessage redirects after the user dismisses the message.
                if(string.IsNullOrEmpty(PostMessage) && !string.IsNullOrEmpty(Model.RedirectUrl)) navigationManager.NavigateTo(Model.RedirectUrl, true);

            }
            catch(Exception e)
            {
                // Any failure from saving or mailing ends here: the exception message is shown
                // after a fixed prefix, PostOk becomes false and the exception is logged through
                // LogHelper for TFormModel.
                PostMessage = "Chyba odeslání: " + e.Message;
                PostOk = false;
                LogHelper.LogException<TFormModel>(e);
            }
            finally
            {


                IsPosting = false;
                await InvokeAsync(StateHasChanged);
            }
        }

        protected virtual async Task sendMails(List<MailConfig> mails)
        {
            await messageService.SendMessages(mails, FormModel, FormModel);

        }

        protected virtual async Task closeMessage()
        {
            // The message is cleared first; after a successful post this then either redirects
            // with a full reload or, when ResetForm is set, starts over with a fresh model.
            PostMessage = "";
            if (PostOk)
            {


                if (!string.IsNullOrEmpty(Model.RedirectUrl))
                {
                    NavManager.NavigateTo(Model.RedirectUrl, true);
                    // Returning skips the re-render because the page is being reloaded.
                    return;
                }
                if (Model.ResetForm) FormModel = createModel();
            }
            await InvokeAsync(StateHasChanged);
        }
    }
}
