using System;
using System.IO;
using LitJson;
using UnityEngine;
using Xunit;

[Collection("Unity scene")]
public class UITests
{
	[Fact]
	public void AvatarPreviewAnswersThePageWithThePartsPicked()
	{
		// FrameLoop is static, so it is reset before and after to keep other scene tests out of
		// this one
		FrameLoop.Reset();
		Customizations.maleHeads.Add(new CustomizationData(JsonMapper.ToObject("{\"sprite\":\"head0\"}")));
		Customizations.maleHeads.Add(new CustomizationData(JsonMapper.ToObject("{\"sprite\":\"head1\"}")));
		Customizations.maleHairs.Add(new CustomizationData(JsonMapper.ToObject("{\"sprite\":\"hair0\"}")));
		Customizations.accessories.Add(new CustomizationData(JsonMapper.ToObject("{\"sprite\":\"acc0\"}")));
		Customizations.hairColors.Add(new HairColorData(JsonMapper.ToObject("{\"priority\":7,\"hue\":0.5}")));
		var ui = new GameObject("UIManager");
		ui.AddComponent<UIManager>();
		ui.AddComponent<CoherentUIView>();
		var page = new StringWriter();
		TextWriter stdout = Console.Out;
		// the page's messages go to standard output, so it is captured here and always restored
		Console.SetOut(page);
		try
		{
			FrameLoop.Step(1f / 60);
			// "true [1,0,0,0]" asks for a male avatar with head 1 and the first hair, accessory
			// and colour; hairColor comes back as that colour's priority, 7
			UIManager.v.Raise("GetAvatarPreview", "true [1,0,0,0]");
		}
		finally { Console.SetOut(stdout); FrameLoop.Reset(); }
		Assert.Contains("ui> LOADED []", page.ToString());
		Assert.Contains("ui> GetAvatarPreview = {\"name\":null,\"isMale\":true,\"head\":\"head1\",\"accessory\":\"acc0\",\"hair\":\"hair0\",\"hairColor\":\"7\",", page.ToString());
	}
}
