/*
 * Collects a flat list of display entries for a panel or tooltip, with each Add method appending
 * one entry, or a small nested tree, in call order. GetInfoObject copies the current list into a
 * new array inside an ElementLayoutInfo, so later additions do not change an info object already
 * taken. AddLayout appends another layout's entries after this one's.
 */
using System.Collections.Generic;
using System.Linq;

public class ElementLayout
{
	private List<ElementEntry> elements = new List<ElementEntry>();
	public ElementLayout() 
	{ 
	}

	public ElementLayoutInfo GetInfoObject()
	{
		ElementLayoutInfo info = new ElementLayoutInfo();
		info.elements = elements.ToArray();
		return info;
	}

	public void AddLayout(ElementLayout layout)
	{
		foreach (ElementEntry element in layout.elements)
		{
			elements.Add(element);
		}
	}

	public void AddLineBreak()
	{
		ElementEntry element = new ElementEntry();
		// An empty div entry serves as the line break.
		element.content = "<div style=''></div>";
		elements.Add(element);
	}

	public void AddAttribute(string name, string value, string style = null)
	{
		ElementEntry element = new ElementEntry();
		element.className = "attributeRow";
		// Content is the value, then the name, then an opening em tag: value 5 and name Armor give
		// "5: Armor<em>".
		element.content = value + ": " + name + "<em>";
		element.customStyle = style;
		elements.Add(element);
	}

	public void AddComponent(string name, string value)
	{
		ElementEntry element = new ElementEntry();
		element.className = "componentRow";
		element.content = name + " ---------> " + value;
		elements.Add(element);
	}

	/// <summary>
	/// Builds a wrapper whose info child holds the name and the type. With addIcon, an icon entry
	/// is placed first inside its own parent entry. addTooltip has an effect only when addIcon is
	/// set.
	/// </summary>
	public void AddItemTitle(Item item, bool addIcon = false, bool addTooltip = false)
	{
		string name = item.Name;
		string type = item.getTangibleData().type;

		ElementEntry parent;
		parent = new ElementEntry();
		if (addIcon)
		{
			ItemSlotInfo icon = new ItemSlotInfo();
			icon.icon = TangibleData.GetItemIconInfo(item);
			if (addTooltip)
			{
				// The tooltip is itself a layout, converted here to its info object.
				icon.tooltip = TangibleData.GetToolTip(item, true).GetInfoObject();
			}
			ElementEntry iconElement = new ElementEntry();
			iconElement.idName = "auctionItemIcon";
			iconElement.className = "iconFrame";
			iconElement.customData = icon;
			parent.idName = "auctionItemWrapper";
			parent.children = new ElementEntry[] { iconElement };
		}

		ElementEntry nameElement = new ElementEntry();
		nameElement.className = "auctionItemName";
		nameElement.content = name;
		ElementEntry typeElement = new ElementEntry();
		typeElement.className = "auctionItemType";
		typeElement.content = type;
		ElementEntry info = new ElementEntry();
		info.className = "auctionItemInfo";
		info.children = new ElementEntry[] { nameElement, typeElement };

		ElementEntry wrapper = new ElementEntry();
		wrapper.className = "auctionItemWrapper";
		if (addIcon)
		{
			wrapper.children = new ElementEntry[] { parent, info };
		}
		else
		{
			wrapper.children = new ElementEntry[] { info };
		}

		elements.Add(wrapper);
	}

	public void AddTitle(string title)
	{
		ElementEntry element;

		element = new ElementEntry();
		element.className = "auctionItemName";
		element.content = title;

		elements.Add(element);
	}

	public void AddParagraph(string body, string style = null)
	{
		ElementEntry element = new ElementEntry();
		element.className = "bodyRow";
		element.content = body;
		element.customStyle = style;
		elements.Add(element);
	}

	public void AddArmorPreview(AvatarInfo avatarInfo)
	{
		ElementEntry element = new ElementEntry();
		element.className = "previewRow";
		element.customData = avatarInfo;
		elements.Add(element);
	}
}
