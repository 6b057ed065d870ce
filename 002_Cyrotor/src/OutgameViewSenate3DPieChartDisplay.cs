/*
 * Feeds a fixed set of percentages and icons into a child 3D pie chart once that chart can accept
 * sectors. It pushes each material's animation range to its shader every frame, and it replays the
 * chart's start animation whenever the scan-view shader evolver starts showing.
 */
using Cyrotor;
using UnityEngine;

public class OutgameViewSenate3DPieChartDisplay : Senate3DPieChartDisplay
{
	public MainMenuGlobalShaderEvolver ScanViewShaderEvolver;

	public float[] Percentages;

	public Texture2D[] Icons;

	public Material[] Materials;

	public Vector4[] MinMaxAnimations;

	private Senate3DPieChart pieChart;

	private bool isInit;

	public void Init()
	{
		if (isInit)
		{
			return;
		}
		for (int i = 0; i < Percentages.Length; i++)
		{
			// Icons must be at least as long as Percentages. Sectors get the default color, so
			// only the icon and the share tell them apart.
			pieChart.AddSector(Percentages[i], Icons[i], default(Color));
		}
		pieChart.ChangeHoverIndex(-1);
		isInit = true;
		ApplyMinMaxAnimation();
		ApplyScanViewKeyword();
		PlayPieChartAnim();
	}

	public void PlayPieChartAnim()
	{
		if (pieChart == null)
		{
			return;
		}
		pieChart.PlayStartAnim();
	}

	private void OnEnable()
	{
		if (pieChart == null)
		{
			pieChart = GetComponentInChildren<Senate3DPieChart>();
		}
		if (ScanViewShaderEvolver != null)
		{
			ScanViewShaderEvolver.StartShow += StartShowScanView;
		}
	}

	private void Update()
	{
		ApplyMinMaxAnimation();
		// Init runs on the first frame the chart reports CanAddSector. After that, isInit stops
		// the sectors from being added a second time.
		if (!isInit && pieChart.CanAddSector)
		{
			Init();
		}
	}

	private void ApplyMinMaxAnimation()
	{
		for (int i = 0; i < Materials.Length; i++)
		{
			// MinMaxAnimations is indexed in step with Materials, so it needs at least as many
			// entries.
			Materials[i].SetVector("_MinMaxAnimation", MinMaxAnimations[i]);
		}
	}

	private void ApplyScanViewKeyword()
	{
		for (int i = 0; i < Materials.Length; i++)
		{
			Materials[i].EnableKeyword("SCAN_VIEW");
		}
	}

	private void StartShowScanView(BaseShaderEvolverComponent evolver)
	{
		PlayPieChartAnim();
	}
}
