/*
 * Two event types, one carrying a panel Type and one a panel name, each paired with the UIManager
 * it concerns.
 */
using System;
using JallaFen.UI;

namespace JallaFen
{
public class OnOpenPanelNotFound : Event
{
    public Type type;
    public UIManager uimanager;
    public OnOpenPanelNotFound(Type type, UIManager uimanager) :base()
	{
		this.type = type;
		this.uimanager = uimanager; 
	}
}

public class OnOpenPanelNotFoundByName : Event
{
    public string name;
    public UIManager uimanager;
    public OnOpenPanelNotFoundByName(string name, UIManager uimanager) : base()
	{
		this.name = name;
		this.uimanager = uimanager; 
	}
}
}
