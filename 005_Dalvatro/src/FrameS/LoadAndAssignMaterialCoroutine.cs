/*
 * Assigns a named material with a color to one submesh of a target. When the manager's base list
 * has no loaded copy of that material, it first loads the material from the custom materials
 * folder. The target is resolved in the constructor, either by transform id under a model root or
 * given directly. The lookup and any load run in DelayedInit, so they happen when the serial
 * coroutine starts rather than at construction.
 */
using UnityEngine;
using Dorlenia;
using Dorlenia.Lib3D;
using System.IO;
using Zallevel;

namespace FrameS
{
	public class LoadAndAssignMaterialCoroutine : SerialCoroutine
	{
		private readonly string matName;
		private readonly Color color;
		private readonly TransformLabel target;
		private readonly int submeshIdx;

		public LoadAndAssignMaterialCoroutine(string matName, Color color, GameObject modelRoot, int meshId, int submeshIdx)
		{
			this.matName = matName;
			this.color = color;
			this.target = TransformLabel.FindObjectFromTransformId(modelRoot, meshId);
			this.submeshIdx = submeshIdx;
		}

		public LoadAndAssignMaterialCoroutine(string matName, Color color, TransformLabel target, int submeshIdx)
		{
			this.matName = matName;
			this.color = color;
			this.target = target;
			this.submeshIdx = submeshIdx;
		}

		protected override void DelayedInit()
		{
			base.DelayedInit();

			// A transform id that matched nothing adds no child work and assigns nothing.
			if (target == null)
			{
				return;
			}

			var baseMaterial = ManagersHUB.instance.matMan.BaseMaterialList.Find(x => x.description == matName);
			// An entry that exists but has no material is treated like a missing one and is loaded
			// from disk.
			if (baseMaterial?.mat != null)
			{
				ManagersHUB.instance.matMan.DirectAssignMat(matName, color, target, submeshIdx);
				return;
			}

			// load
			string path = Path.Combine(GenericSettings<Configuration>.instance.matCustomPath, matName + DorleniaMaterialFormat.extension);

			CoroutineInterface loader = ManagersHUB.instance.matMan.LoaderCustomMatInManager(path, null, false);
			AddChildCoroutine(loader);

			// The assignment waits for the loader's success event, so a failed load assigns
			// nothing.
			loader.successEvent += () =>
			{
				ManagersHUB.instance.matMan.DirectAssignMat(matName, color, target, submeshIdx);
			};
		}
	}
}
