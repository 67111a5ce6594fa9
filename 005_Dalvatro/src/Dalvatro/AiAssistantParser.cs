/*
 * Runs on a BaseThread worker and calls ReadAssistantFromPersistent on each model in the given
 * list, one after another.
 */
using FrameS;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.Networking;
using Dorlenia;

namespace Dalvatro
{
	public class AiAssistantParser : BaseThread
	{
		private List<ModelData> modelsList;
		public AiAssistantParser(List<ModelData> modelsList)
		{
			this.modelsList = modelsList;
		}
		protected override void ThreadFunction()
		{
			foreach (ModelData model in modelsList)
			{
				model.ReadAssistantFromPersistent();
			}
		}
	}
}
