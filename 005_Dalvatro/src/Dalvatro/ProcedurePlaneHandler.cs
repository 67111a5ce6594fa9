using UnityEngine;
using Dorlenia;
using Dorlenia.ExtendColors;
using Dorlenia.ExtendGameObjects;
using Dorlenia.ExtendMaterials;

namespace Dalvatro
{
	/// <summary>
	/// Shows an optional ground plane for 3D procedures, using a per-procedure color and height.
	/// </summary>
	public class ProcedurePlaneHandler : SingleAccessPoint<ProcedurePlaneHandler>
	{
		[SerializeField] GameObject planeGO;

		private bool procPlaneVisibility = false;

		// tells if some plane was defined
		private bool planeExists = false;

		// plane local material with customizable color (per procedure)
		private Material planeMaterial;

		public override void Awake()
		{
			base.Awake();

            // create custom material and assign to tile panel
            var mRenderer = planeGO.GetComponentInChildren<Renderer>(true);
			if(null != mRenderer)
			{
				// The shared material is copied so that changing the color does not affect other
				// renderers that use it.
				planeMaterial = new Material(mRenderer.GetSharedMaterial(0));
				planeMaterial.UpdateMaterialProperties();
				mRenderer.SetSharedMaterial(planeMaterial, 0);
			}
		}

		private void OnDestroy()
		{
			if(null != planeMaterial)
			{
				// The copied material is owned by this handler and must be destroyed here.
				Destroy(planeMaterial);
			}

			planeMaterial = null;
		}

		private void OnEnable()
		{
			// Keeps the plane hidden when re-enabled until a procedure defines one.
			if(!planeExists)
			{
				SetPlaneVisibility(false);
			}
		}

		//used by manager always at procedure start: this proc doesn't need editor mode
		public void Init(DorleniaAnimation anim)
		{
			// An empty planeColor means the procedure has no plane.
			if(null == anim.procedureOptions || string.IsNullOrEmpty(anim.procedureOptions.planeColor))
			{
				planeExists = false;

				SetPlaneVisibility(false);
			}
			else
			{
				planeExists = true;

				//definition of visibility
				SetPlaneVisibility(true);

				//color and height set
				SetPlaneData(anim.procedureOptions.planeColor, anim.procedureOptions.planeHeight);
			}
		}

		public void OnTogglePlaneVisibility()
		{
			SetPlaneVisibility(!procPlaneVisibility);
		}

		private void SetPlaneVisibility(bool visible)
		{
			procPlaneVisibility = visible;
			// The toggle state is kept separately, but the plane shows only when one exists.
			planeGO.SetActive(planeExists && visible);
		}

		private void SetPlaneData(string colorHex, float planeHeight)
		{
			Color newColor = colorHex.ThreadSafeColorFromHexString();

			PreviewColorMaterial(newColor);

			//SET POSITION
			planeGO.transform.position = new Vector3(planeGO.transform.position.x, planeHeight, planeGO.transform.position.z);
		}

		private void PreviewColorMaterial(Color colToApply)
		{
			if(null != planeMaterial)
			{
				planeMaterial.SetColor("_Color", colToApply);
			}
		}
	}
}
