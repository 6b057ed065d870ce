using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;
using UnityEngine;
using UnityEngine.Rendering;

#if ENABLE_DIAGNOSTICS
#endif

public class CoordinationRequestLabel : GuiPanel, IDragDropClient
{
	public AgeTooltip SenderTooltip;
	public AgeTooltip RequestTooltip;
	public AgeTooltip ButtonDismissTooltip;
	public AgeTransform TextFieldContainer;
	public AgePrimitiveImage RequestTypeImage;
	public AgePrimitiveImage SenderBackgroundImage;
	public AgePrimitiveImage SenderEmpireImage;
	public AgeTransform DismissButtonContainer;

	public AgeTransform BottomAnchor;
	public AgeControlTextField TextField;
	
	protected override void Awake()
	{
		base.Awake();
		this.metaModifiers = base.GetComponentsInChildren<LabelMetaModifier>();
	}

	public CoordinationRequest CoordinationRequest
	{
		get
		{
			return this.privateCoordinationRequest;
		}
		private set
		{
			if (this.privateCoordinationRequest != null)
			{
				this.privateCoordinationRequest.PositionChanged -= new EventHandler(this.CoordinationRequest_PositionChanged);
				this.privateCoordinationRequest.MessageChanged -= new EventHandler(this.CoordinationRequest_MessageChanged);
				this.privateCoordinationRequest.VisibilityChanged -= new EventHandler(this.PrivateCoordinationRequest_VisibilityChanged);
			}

			this.privateCoordinationRequest = value;
			if (this.privateCoordinationRequest != null)
			{
				this.privateCoordinationRequest.PositionChanged += new EventHandler(this.CoordinationRequest_PositionChanged);
				this.privateCoordinationRequest.MessageChanged += new EventHandler(this.CoordinationRequest_MessageChanged);
				this.privateCoordinationRequest.VisibilityChanged += new EventHandler(this.PrivateCoordinationRequest_VisibilityChanged);
			}
		}
	}

	public CoordinationRequestLabelsWindow Parent { get; set; }

	public bool CulledIn { get; set; }

	public bool DestroyOnEndHide { get; set; }

	public StaticString CurrentLayerDescriptor { get; private set; }

	public AgeModifierAlpha RequestModifierAlpha
	{
		get
		{
			if (requestModifierAlpha == null)
			{
				requestModifierAlpha = this.GetComponent<AgeModifierAlpha>();
				Gui.AssertNotNull(requestModifierAlpha);
			}
			return requestModifierAlpha;
		}
	}

	protected ILayerService LayerService
	{
		get
		{
			return this.layerService;
		}
		set
		{
			if (this.layerService != null)
			{
				this.layerService.LayerDescriptorChanged -= new EventHandler<LayerDescriptorChangedEventArgs>(this.LayerService_LayerDescriptorChanged);
			}

			this.layerService = value;
			if (layerService != null)
			{
				this.layerService.LayerDescriptorChanged += new EventHandler<LayerDescriptorChangedEventArgs>(this.LayerService_LayerDescriptorChanged);
			}
		}
	}

	public bool IsOwner => Gui.PlayerEmpire == this.CoordinationRequest.OwnerEmpire;

	public void Bind(CoordinationRequest coordinationRequest)
	{
		this.CoordinationRequest = coordinationRequest;
		Gui.AssertNotNull(this.CoordinationRequest);

		requestService = Services.GetService<ICoordinationRequestRepositoryService>();
		Gui.AssertNotNull(requestService);

		ILayerService layerService = Services.GetService<ILayerService>();
		Gui.AssertNotNull(layerService);
		this.LayerService = layerService;

		this.CulledIn = true;
		this.RequestTypeImage.Image = Gui.GetTexture(this.CoordinationRequest.Name, Gui.ImageSize.Medium, null);
		this.SenderBackgroundImage.TintColor = this.CoordinationRequest.OwnerEmpire.Color;

		Cyrotor.Unity.Gui.ExtendedGuiElement egui = Gui.GetExtendedGuiElement("CoordinationRequestSenderBackground");
		if (egui != null)
		{
			this.SenderBackgroundImage.AgeTransform.Alpha = egui.Color.a;
		}

		this.SenderEmpireImage.Image = Gui.GuiWrapperProviderService.GetGuiEmpire(this.CoordinationRequest.OwnerEmpire).GetImage(Gui.ImageSize.Medium);

		this.SetTooltips();

		this.TextField.AgeTransform.Enable = this.IsOwner;

		if (this.CanShowRequestLabel())
		{
			Show();
		}

		for (int i = 0; i < this.metaModifiers.Length; i++)
		{
			this.metaModifiers[i].AnimateToLayerInstant((string)this.LayerService.LayerDescriptorCurrent);
		}

		this.RefreshPositionAndSize(Gui.GetCamera());

		this.isOwnedByAI = this.CoordinationRequest.OwnerEmpire.IsControlledByAI;

		dragDropWindow = Gui.GuiService.GetWindow<DragDropWindow>(true);
		coordinationRequestLabelsWindow = Gui.GuiService.GetWindow<CoordinationRequestLabelsWindow>(true);
	}

	public void Unbind()
	{
		if (this.isDragging)
		{
			this.dragDropWindow.CancelDragDrop();
		}

		this.SenderTooltip.ReleaseData();
		this.RequestTooltip.ReleaseData();
		this.ButtonDismissTooltip.ReleaseData();

		this.CoordinationRequest = null;
		this.Parent = null;
		this.requestService = null;
		this.LayerService = null;
		this.dragDropWindow = null;
		this.coordinationRequestLabelsWindow = null;

		Hide();
	}

	public void RefreshPositionAndSize(Camera camera)
	{
		Vector3 position = this.CoordinationRequest.GalaxyPosition;
		Vector3 pos = camera.WorldToScreenPoint(position);
		this.AgeTransform.Position = new Rect(pos.x - (this.BottomAnchor.Width * 0.5f), Screen.height - pos.y + this.BottomAnchor.Height, this.AgeTransform.Position.width, this.AgeTransform.Position.height);
	}

	public bool CanShowRequestLabel() => this.CoordinationRequest.IsVisible(Gui.PlayerEmpire) && this.requestService.ShowRequestToggle && !Shown;

	public bool CanFocusTextField() => IsOwner && Shown && AgeManager.Instance.FocusedControl != this.TextField;

	public void ShowOrHideIfVisibleByEmpire(Empire lookingEmpire)
	{
		Gui.AssertNotNull(this.CoordinationRequest);

		if (!Visible && CanShowRequestLabel())
		{
			Show();
		}
	}

	public void SetFocus()
	{
		if (CanFocusTextField())
		{
			UnityCoroutine.StartCoroutine(this, ActivateFocusAtNextFrame(), Gui.CoroutineExceptionCb);
		}
	}

	public void ApplyDrop(IDragDropTarget dragDropTarget)
	{
		ICameraService cameraService = Services.GetService<ICameraService>();
		GalaxyViewCameraController galaxyViewCameraController = cameraService.CameraController as GalaxyViewCameraController;
		Vector3 mouseWorldPosition = galaxyViewCameraController.InterpolateMousePositionOnWorldPlane(Input.mousePosition, null);
		GalaxyPosition targetPosition = new GalaxyPosition(mouseWorldPosition);

		OrderUpdateCoordinationRequest orderUpdateCoordinationRequest = new OrderUpdateCoordinationRequest(this.CoordinationRequest.OwnerEmpire.Index, this.CoordinationRequest, targetPosition, this.TextField.Label.Text);
		Ticket ticket;
		Gui.GetActivePlayerController().PostOrder(orderUpdateCoordinationRequest, out ticket, new EventHandler<TicketRaisedEventArgs>(OnUpdateOrderProcessed));
	}

	public void OnDragDropCancelled()
	{
		this.isDragging = false;
		AgeTransform.AgeControl.OnResetInteraction();
		ButtonDismissTooltip.AgeTransform.AgeControl.OnResetInteraction();
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		PlayModifierAlpha(false);
		this.Dirty = true;
	}

	protected override void OnBeginHide(bool instant)
	{
		base.OnBeginHide(instant);
		PlayModifierAlpha(true);
	}

	protected override void OnEndHide()
	{
		base.OnEndHide();

		if (this.DestroyOnEndHide)
		{
			ButtonDismissTooltip.ReleaseData();
			UnityEngine.Object.Destroy(gameObject);
		}
	}

	protected override void Refresh()
	{
		base.Refresh();

		this.TextField.Label.Text = this.CoordinationRequest.Message;
		this.RefreshPositionAndSize(Gui.GetCamera());
	}

	private void OnDragStartedCb(GameObject obj = null)
	{
		if (this.CoordinationRequest == null || !IsOwner)
		{
			return;
		}

		this.dragDropWindow.CoordinationRequestDraggedItem.CoordinationRequestLabel = this;
		this.dragDropWindow.StartDragDrop(this, dragDropWindow.CoordinationRequestDraggedItem, new List<IDragDropTarget>(), null, true);

		this.isDragging = true;

		this.TextField.FocusLoss();
		AgeManager.Instance.FocusedControl = null;
	}

	private void OnDismissCb(GameObject obj = null)
	{
		if (IsOwner)
		{
			OrderRemoveCoordinationRequest orderRemoveCoordinationRequest = new OrderRemoveCoordinationRequest(this.CoordinationRequest);
			Gui.GetActivePlayerController().PostOrder(orderRemoveCoordinationRequest);
		}
		else
		{
			Hide();
			this.CoordinationRequest.SetForceHidden(true);
			this.CoordinationRequest.UpdateVisiblity(Gui.PlayerEmpire);
		}
	}

	private void OnTextFieldLoseFocusCb(GameObject obj = null)
	{
		if (this.isOwnedByAI || this.CoordinationRequest == null)
		{
			return;
		}

		string message = this.TextField.Label.Text.Trim();

		if (message != this.CoordinationRequest.Message && wasFocused)
		{
			OrderUpdateCoordinationRequest orderUpdateCoordinationRequest = new OrderUpdateCoordinationRequest(this.CoordinationRequest.OwnerEmpire.Index, this.CoordinationRequest, this.CoordinationRequest.GalaxyPosition, message);
			Ticket ticket;
			Gui.GetActivePlayerController().PostOrder(orderUpdateCoordinationRequest, out ticket, new EventHandler<TicketRaisedEventArgs>(OnUpdateOrderProcessed));
		}

		wasFocused = false;
	}

	private void OnTextFieldValidateCb(GameObject obj = null)
	{
		if (this.isOwnedByAI || this.CoordinationRequest == null)
		{
			return;
		}

		string message = this.TextField.Label.Text.Trim();

		if (Visible)
		{
			AgeManager.Instance.FocusedControl = null;
		}

		OrderUpdateCoordinationRequest orderUpdateCoordinationRequest = new OrderUpdateCoordinationRequest(this.CoordinationRequest.OwnerEmpire.Index, this.CoordinationRequest, this.CoordinationRequest.GalaxyPosition, message);
		Ticket ticket;
		Gui.GetActivePlayerController().PostOrder(orderUpdateCoordinationRequest, out ticket, new EventHandler<TicketRaisedEventArgs>(OnUpdateOrderProcessed));
	}

	private void OnTextFieldGainFocusCb(GameObject obj = null)
	{
		wasFocused = true;
		this.TextField.Label.AutoTruncate = false;
		this.TextFieldContainer.AgeTooltip.Content = string.Empty;
	}

	private void CoordinationRequest_PositionChanged(object sender, EventArgs e)
	{
		this.RefreshPositionAndSize(Gui.GetCamera());
	}

	private void CoordinationRequest_MessageChanged(object sender, EventArgs e)
	{
		this.TextField.Label.Text = this.CoordinationRequest.Message;
		this.TruncateTextFieldIfNeeded();

		this.CoordinationRequest.SetForceHidden(false);
		this.CoordinationRequest.UpdateVisiblity(Gui.PlayerEmpire);

		if (!this.IsOwner && CanShowRequestLabel())
		{
			PlayModifierAlpha(true);
		}
	}

	private void OnApplyHighDefinition(float scale)
	{
		this.Dirty = true;
	}

	private void SetTooltips()
	{
		this.RequestTooltip.Content = Gui.Localize("%CoordinationTools" + this.CoordinationRequest.RequestType + "CoordinationRequestTooltip");

		GuiEmpire guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(this.CoordinationRequest.OwnerEmpire);

		if (this.IsOwner)
		{
			this.SenderTooltip.Content = Gui.Localize("%CoordinationToolsSenderCoordinationRequestTooltip");
			this.ButtonDismissTooltip.Content = Gui.Localize("%CoordinationToolsSenderDismissCoordinationRequestTooltip");
		}
		else
		{
			string senderInfo = guiEmpire.LocalizedName + " (";
			senderInfo += guiEmpire.GuiFaction.GetSymbolString(false) + guiEmpire.GuiFaction.LocalizedName + ")";
			senderInfo = Gui.ColorizeText(senderInfo, guiEmpire.Color);
			this.SenderTooltip.Content = Gui.Localize("%CoordinationToolsReceiverCoordinationRequestTooltip", senderInfo);
			this.ButtonDismissTooltip.Content = Gui.Localize("%CoordinationToolsReceiverDismissCoordinationRequestTooltip");
		}
	}

	protected System.Collections.IEnumerator ActivateFocusAtNextFrame()
	{
		yield return null;
		this.TextField.OnValidateObject = gameObject;
		AgeManager.Instance.FocusedControl = this.TextField;
	}

	private void OnUpdateOrderProcessed(object sender, TicketRaisedEventArgs e)
	{
		if (e.Result == PostOrderResponse.Processed)
		{
			this.Dirty = true;
			this.SetTooltips();
		}
	}

	private void PrivateCoordinationRequest_VisibilityChanged(object sender, EventArgs e)
	{
		if (!CanShowRequestLabel() && Shown)
		{
			this.Visible = false;
		}
		else if (this.requestService.ShowRequestToggle && !Shown && CanShowRequestLabel())
		{
			Show();
		}
	}

	private void LayerService_LayerDescriptorChanged(object sender, LayerDescriptorChangedEventArgs e)
	{
		this.CurrentLayerDescriptor = e.TargetLayerDescriptor;

		for (int i = 0; i < this.metaModifiers.Length; i++)
		{
			this.metaModifiers[i].AnimateToLayer((string)this.CurrentLayerDescriptor);
		}

		if (this.TextField.Focused && !this.coordinationRequestLabelsWindow.CanShowTextFieldDependingOnLayer(this.LayerService.LayerDescriptorCurrent))
		{
			this.TextField.FocusLoss();
			AgeManager.Instance.FocusedControl = null;
		}

		if (DragDropWindow.IsGalaxyDragAndDropInProgress && this.isDragging)
		{
			IGuiGameWindowService guiGameWindowService = Services.GetService<IGuiGameWindowService>();

			if (guiGameWindowService.IsAnyScreenVisible || !this.coordinationRequestLabelsWindow.CanShowRequestsDependingOnLayer(this.LayerService.LayerDescriptorCurrent))
			{
				this.dragDropWindow.CancelDragDrop();
			}
		}
	}

	private void TruncateTextFieldIfNeeded()
	{
		if (!string.IsNullOrEmpty(this.TextField.Label.Text))
		{
			this.TextField.Label.AutoTruncate = false;
			this.TextField.Label.ComputeTextWidth(this.TextField.Label.Text, false);
			this.TextField.Label.FitToTextWidth();

			bool truncate = this.TextField.Label.AgeTransform.Width > this.TextField.AgeTransform.Width;

			if (truncate)
			{
				this.TextField.Label.AgeTransform.Width = this.TextField.AgeTransform.Width - this.TextField.Label.AgeTransform.PixelMarginLeft;
				this.TextFieldContainer.AgeTooltip.Content = this.TextField.Label.Text;
			}
			else
			{
				this.TextFieldContainer.AgeTooltip.Content = string.Empty;
			}

			this.TextField.Label.AutoTruncate = truncate;
		}
	}

	private void PlayModifierAlpha(bool reverse = false)
	{
		this.RequestModifierAlpha.StartAlpha = 0.0f;
		this.RequestModifierAlpha.EndAlpha = 1.0f;

		if (reverse)
		{
			this.RequestModifierAlpha.StartAnimationReverse();
		}
		else
		{
			this.RequestModifierAlpha.StartAnimation();
		}
	}

	private CoordinationRequest privateCoordinationRequest;
	private ICoordinationRequestRepositoryService requestService;
	private ILayerService layerService;
	private CoordinationRequestLabelsWindow coordinationRequestLabelsWindow;
	private DragDropWindow dragDropWindow;
	private AgeModifierAlpha requestModifierAlpha;
	private LabelMetaModifier[] metaModifiers;
	private bool isDragging;
	private bool wasFocused;
	private bool isOwnedByAI;
}
