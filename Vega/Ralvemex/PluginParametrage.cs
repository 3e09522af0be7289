/*
 * Registers the Ralvemex plugin under a fixed name, specific need and priority. Its single entry
 * routes code reading to PluginCodeClient, and parameter handling is left to the base class.
 */
using PlugIns;
using TemplateObjet.ParamsControl;

namespace Ralvemex
{
		public class PluginParametrage : Plugin
		{
				public override void SetParamsList(ParamsSet Params)
				{
						base.SetParamsList(Params);
				}

				public override void ApplyParams(IParamsValues Options)
				{
						base.ApplyParams(Options);
				}

				protected override string GetSpecificsNeed()
				{
						return "Ralvemex";
				}

				protected override int GetPriority()
				{
						return 10000;
				}

				protected override string GetName()
				{
						return "Ralvemex";
				}

				protected override PluginEntry[] GetEntries()
				{
						// PluginLectureCode receives the PluginCodeClient type, and that type's
						// RunPlug handles scanned codes.
						return new PluginEntry[] {new PluginLectureCode(typeof(PluginCodeClient))};
				}
		}
}
