/*
 * Manages state changes of content that implements IStateContent. A per-schema IStateService,
 * looked up by the content's schema name, can take over each step: when it returns false, the
 * default handling stops. By default a state is set, the content is saved and the state's mail
 * configs are sent.
 */
using Elvavex.Config;
using Elvavex.Contents;
using Elvavex.Helpers;
using Elvavex.Sites;
using Elvavex.Web.Config;
using Elvavex.Web.Helpers;
using Elvavex.Web.Services;
using Elvavex.Web.Services.DynamicPage;
using Elvavex.WebModules.Configs;
using System.Data;
using System.Xml.Schema;

namespace Elvavex.WebModules.Services;
public class StateService(ModuleManager manager, Elvavex.Web.Services.MessageService messageService, Common.KeyDependencyFactory<IStateService, string> keyService)
{
	/// <summary>
	/// The key service is looked up by SchemaName, so each schema can have its own handler; null
	/// means the default handling only.
	/// </summary>
	protected virtual IStateService? getStateService(ContentBase content) => keyService.GetKeyService(content.SchemaName);

	/// <summary>
	/// State configurations for siteName
	/// </summary>
	public IEnumerable<Elvavex.WebModules.Configs.StateConfig> AllStateConfigs(string siteName) => manager.All(siteName).OfType<Elvavex.WebModules.Configs.StateConfig>();

	/// <summary>
	/// The content is cast to IStateContent, so other content throws InvalidCastException. The
	/// order is state, then save, then mails, so the mails see the saved state.
	/// </summary>
	public async Task SaveNew(ContentBase content, Elvavex.WebModules.Configs.IStateConfig stateConfig)
	{
		var service = getStateService(content);
		if (service != null) if (!await service.SaveNew(content, stateConfig)) return;

		((Elvavex.WebModules.Models.IStateContent)content).State = stateConfig.InitialState;
		content.Save();
		await SendEmails(content, stateConfig);
	}

	public async Task SendEmails(ContentBase content, Elvavex.WebModules.Configs.IStateConfig stateConfig)
	{
		// Only a state whose Name matches the content's current State sends mail; with no match
		// nothing is sent.
		var state = stateConfig.States.FirstOrDefault(it => it.Name == ((Elvavex.WebModules.Models.IStateContent)content).State);
		if (state is not null) await SendEmails(content, state, stateConfig.SiteName);
	}

	public async Task SendEmails(ContentBase content, Elvavex.WebModules.Models.State state, string siteName)
	{
		var service = getStateService(content);
		if (service != null) if (!await service.SendEmails(content, state, siteName)) return;

		if (state is not null && state.MailConfigsUUIDs?.Any() is true)
		{
			// Each UUID is loaded as a MailConfig for the site, and UUIDs that load to null are
			// skipped.
			var mailConfigs = state.MailConfigsUUIDs.Select(it => new MailConfig() { SiteName = siteName, UUID = it }.AsActual()).Where(it => it is not null).ToArray();
			foreach (var mailConfig in mailConfigs)
			{
				// A failure is logged per mail config, so one failing message does not stop the
				// others.
				try
				{
					await messageService.SendMessage(mailConfig, content, content);
				}
				catch (Exception ex)
				{
					ex.LogException<StateService>($"Error send state mail '{mailConfig.UUID}' for state '{state.Name}' site: '{siteName}'");
				}
			}
		}
	}

	public async Task ChangeState(ContentBase content, Elvavex.WebModules.Models.State newState, string siteName, bool sendMails = true, bool saveTarget = true)
	{
		var service = getStateService(content);
		// A custom service returning false cancels the state change, the save and the mails.
		if (service != null) if (!await service.ChangeState(content, newState, siteName, sendMails, saveTarget)) return;

		((Elvavex.WebModules.Models.IStateContent)content).State = newState.Name;

		if (saveTarget)
		{
			content.Save();
		}

		if (sendMails) await SendEmails(content, newState, siteName);
	}

	/// <summary>
	/// Loads the StateConfig for the site and module key, then finds the state whose Name equals
	/// InitialState. It throws if the config or that state is missing, and otherwise runs
	/// ChangeState with the same flags.
	/// </summary>
	public Task SetInitialState(ContentBase content, string siteName, string moduleKey, bool sendMails = true, bool saveTarget = true)
	{
		var cfg = new StateConfig() { SiteName = siteName, ModuleKey = moduleKey }.AsActual(false);
		var initState = cfg?.States?.FirstOrDefault(it => it.Name == cfg.InitialState);
		if (initState is null) throw new Exception($"Initial state is not defined for modulekey: '{moduleKey}' site: '{siteName}'");
		return ChangeState(content, initState!, siteName, sendMails, saveTarget);
	}
}
