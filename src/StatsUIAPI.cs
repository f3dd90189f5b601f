/*
 * Connects the local player's game state to the Coherent UI view, in both directions. Bind
 * registers handlers that the view calls to pull values: attribute strings, knowledge and upgrade
 * info, and a science-spend request that opens a confirmation dialog. The Send* and Add* methods
 * push updates the other way: each builds its payload and passes a UIManager.v.TriggerEvent call
 * to ThreadEvents.Main. Knowledge, upgrade, ammo and recipe tooltips are built with ElementLayout
 * and sent as layout info objects. The only shared mutable state is the static day/night timer,
 * which OnUpdate must be polled to advance.
 */
using UnityEngine;
using Coherent.UI.Binding;
using System;
using System.Collections.Generic;

public class StatsUIAPI
{
    /// <summary>
    /// Interval timer polled by OnUpdate. It is built with 8.75 and reset only after a day/night
    /// event is actually sent.
    /// </summary>
    static Timer dayNightTimer = new Timer(8.75f);
    static int currentBlock = 0;
    static onCallback afo;
    /// <summary>
    /// Event names must match the ones the view's script calls. Call this before the view issues
    /// any of these requests, or the calls have no handler.
    /// </summary>
    public static void Bind()
    {
        UIManager.RegisterEvent("onRequestAttribute", new Func<string, string>(OnRequestAttribute));
        UIManager.RegisterEvent("onRequestKnowledge", new Func<string, KnowledgeInfo>(OnRequestKnowledge));
        UIManager.RegisterEvent("onRequestUpgrade", new Func<string, UpgradeInfo>(OnRequestUpgrade));
        UIManager.RegisterEvent("onScienceSpend", new Action<string>(OnScienceSpend));
    }

    public static void OnUpdate()
    {
        // When the overworld is missing, the method returns before reset(), so the expired timer
        // is checked again on the very next poll instead of waiting a full interval.
        if (dayNightTimer.expired())
        {
            if (EGame.i.getOverworld() == null)
                return;
            dayNightTimer.reset();

            // The quarter-hour count is shifted by 24 and wrapped at 96 so it stays in 0..95. For
            // example, 80 becomes 104 and then 8, while 10 becomes 34.
            int curTime = EGame.i.getOverworld().getQuarterHour();
            curTime += 24;
            if (curTime >= 96)
            {
                curTime -= 96;
            }
            UIManager.v.TriggerEvent("OnDayNightUpdate", curTime);
        }
    }

    public static void OnKnowledgeUnlocked(KnowledgeCategory unlocked)
    {
        // Does nothing until a view exists and a local player is loaded, so unlocks during startup
        // are not forwarded.
        if (UIManager.v == null)
            return;
        if (EGame.i.getLocalPlayer() == null)
            return;
        // The category goes to the view as its enum name, because adding string.Empty calls the
        // enum's ToString.
        ThreadEvents.Main(()=> UIManager.v.TriggerEvent("onKnowledgeUnlocked", unlocked + string.Empty)) ;
    }

    /// <summary>
    /// Sets both which categories get setup entries and their display order in
    /// SendAllKnowledgeSetupInfos. A category left out of this array is never sent as setup info,
    /// though other knowledge updates still cover it.
    /// </summary>
    static KnowledgeCategory[] orderedAndVisibleCategories = new KnowledgeCategory[]{
        KnowledgeCategory.BaseConstruction,
        KnowledgeCategory.Consumables,
        KnowledgeCategory.Utilities,
        KnowledgeCategory.FighterArmor,
        KnowledgeCategory.ExplorerArmor,
        KnowledgeCategory.BuilderArmor,
        KnowledgeCategory.PhaseWeapons,
        KnowledgeCategory.ProjectileWeapons,
        KnowledgeCategory.EnergyWeapons,
        KnowledgeCategory.MeleeWeapons,
        KnowledgeCategory.Companions,
        KnowledgeCategory.Transportation,
        KnowledgeCategory.Research };

    static UpgradeInfo OnRequestUpgrade(string arg1)
    {
        // Matches the upgrade name case-insensitively. Unlike the knowledge and attribute handlers
        // there is no try/catch here, so a name that does not parse throws out to the caller.
        return GetUpgradeInfo((PlayerUpgrade)Enum.Parse(typeof(PlayerUpgrade), arg1, true));
    }

    static KnowledgeInfo OnRequestKnowledge(string knowledgeName)
    {
        if (EGame.i.getLocalPlayer() == null)
        {
            Debug.LogError("Requesting knowledge from a null player?!");
            return new KnowledgeInfo();
        }

        // The Count value only holds cat before parsing. Every path that reaches GetKnowledgeInfo
        // has overwritten it with the parsed category.
        KnowledgeCategory cat = KnowledgeCategory.Count;
        try
        {
           // The match is case-insensitive, so "research" and "Research" both resolve to the same
           // category.
           cat = (KnowledgeCategory)(byte)Enum.Parse(typeof(KnowledgeCategory), knowledgeName, true);
        } catch
        {
            Debug.Log("OnRequestKnowledge invalid knowledge category: " + knowledgeName);
            // On a bad name the view gets a freshly constructed KnowledgeInfo instead of an error.
            return new KnowledgeInfo();
        }

        return GetKnowledgeInfo(cat);
    }

    public static void OnCodexChange(LoreData data, int page)
    {
        // page indexes data.pages directly, so it must be a valid page index for that entry.
        AddCodex(data.guid, data.name, page, data.pages[page].title, data.pages[page].body);

        // When page 6 of this particular entry arrives, the codex view also opens on that entry,
        // after the page has been added.
        if (page == 6 && data.guid == "tan1000033")
        {
            ShowCodexBook("tan1000033");
        }

    }

    /// <summary>
    /// Builds the progress bar for one category. lastXP is the requirement of the current rank,
    /// nextXP is the requirement of the next rank, and currentXP is the player's XP in the
    /// category. Markers between the two ranks are placed as percentages, and the tooltip describes
    /// the next rank and its schematics, or reads MASTERED.
    /// </summary>
    static KnowledgeInfo GetKnowledgeInfo(KnowledgeCategory category)
    {
        KnowledgeData currData = null;
        KnowledgeData nextData = null;

        int currRank = 0;

        // GetCurrentRankData fills currRank, currData and nextData through ref. A null currData
        // leaves lastXP at 0, and a null nextData marks the category as mastered.
        EGame.i.getLocalPlayer().Stats.research.GetCurrentRankData(category, ref currRank, ref currData, ref nextData);

        int currXP = (int)(EGame.i.getLocalPlayer().Stats.research.GetXP(category));
        int lastXP = 0;
        int nextXP = 0;
        ElementLayout layout = new ElementLayout();
        if (currData != null)
        {
            lastXP = currData.xpRequirement;
        }
        if (nextData != null)
        {
            nextXP = nextData.xpRequirement;
            layout.AddParagraph("Next Rank: " + nextData.name, "helpHeader");
            layout.AddParagraph("Require " + currXP + " SCIENCE XP to learn next tech. (" + nextData.xpRequirement + ")", "keyHighLt");  
            layout.AddParagraph(nextData.desc, null);
            foreach (string schemaGUID in nextData.schematicGUIDs)
            {
                Item it = new Item();
                it.TangibleGUID = schemaGUID;
                // Each schematic GUID is wrapped in a temporary Item only so that its title can be
                // added to the tooltip.
                TangibleData.AddItemTitle(layout, it, true);
            }
        } else
        {
            // With no next rank, nextXP is set to the current XP, so the view's bar has an upper
            // bound equal to the current value.
            nextXP = currXP;
            layout.AddParagraph("MASTERED", null);  
        }

        List<KnowledgeData> markers = EGame.i.getLocalPlayer().Stats.research.GetMarkedBetweenRank(category, currData);
        KnowledgeMarkerInfo[] markerInfos = new KnowledgeMarkerInfo[markers.Count];
        for (int i = 0; i < markers.Count; i++)
        {
            float diff = nextXP - lastXP;
            float cDiff = currXP - lastXP;
            float mDiff = (float)(markers[i].xpRequirement - (float)lastXP);
            // Gives the marker's position between the two rank thresholds. For example, with
            // lastXP 100, nextXP 300 and a marker at 250, the result is 150 / 200 = 0.75, sent
            // below as 75.
            float per = mDiff / diff;

            ElementLayout markerLayout = new ElementLayout(); 

            markerLayout.AddParagraph("Next Marker: " + markers[i].name, "helpHeader");
            markerLayout.AddParagraph("Require " + currXP + " SCIENCE XP to learn next tech. (" + markers[i].xpRequirement + ")", "keyHighLt");
            markerLayout.AddParagraph(markers[i].desc, null);
            foreach (string schemaGUID in markers[i].schematicGUIDs)
            {
                Item it = new Item();
                it.TangibleGUID = schemaGUID;
                TangibleData.AddItemTitle(markerLayout, it, true);
            }

            markerInfos[i] = new KnowledgeMarkerInfo() { percentage = per * 100, tooltip = markerLayout.GetInfoObject() };
        }

        // The rank is read again from GetCurrentRank, and that value replaces the one
        // GetCurrentRankData wrote into currRank.
        currRank = EGame.i.getLocalPlayer().Stats.research.GetCurrentRank(category);
        return new KnowledgeInfo
        {
            category = category + string.Empty,
            currentXP = currXP,
            nextXP = nextXP,
            lastXP = lastXP,
            rank = currRank,
            markers = markerInfos,
            tooltip = layout.GetInfoObject()
        };
    }

    /// <summary>
    /// Returns the player's current level of one upgrade, plus one tooltip for each of levels 0
    /// through 9. The tooltip count and max are fixed at 10 whatever the player's level.
    /// </summary>
    public static UpgradeInfo GetUpgradeInfo(PlayerUpgrade upgrade)
    {
        // Without a local player, a freshly constructed UpgradeInfo is returned.
        if (EGame.i.getLocalPlayer() == null)
            return new UpgradeInfo();

        UpgradeSet set = EGame.i.getLocalPlayer().Stats.upgradeSet;

        int level = set.GetUpgrade(upgrade);

        ElementLayoutInfo[] tooltips = new ElementLayoutInfo[10];

        for (int i = 0; i < tooltips.Length; i++)
        {
            ElementLayout layout = new ElementLayout();
            UpgradeData data = UpgradeSet.GetUpgradeData(upgrade, i);
            layout.AddParagraph(data.desc, null);
            PlayerAttributes attrs = data.attributes;
            // Loops over every PlayerAttribute index below Count and lists only the attributes
            // this level changes (non-zero), so unchanged stats stay out of the tooltip.
            for (int z = 0; z < (int)PlayerAttribute.Count; z++)
            {
                if (attrs[(PlayerAttribute)(byte)z] != 0)
                {
                    layout.AddAttribute(PlayerAttributes.attributeName[z] + string.Empty, attrs.Get((PlayerAttribute)(byte)z), null);
                }
            }

            // gifts is optional in the upgrade data, and a null list simply adds no item lines.
            if (data.gifts != null)
            {
                foreach (string item in data.gifts)
                {
                    layout.AddItemTitle(new Item() {  TangibleGUID = item}, true, false);
                }
            }
            tooltips[i] = layout.GetInfoObject();
        }

        return new UpgradeInfo
        {
             upgrade = upgrade + string.Empty,
             current = level,
             max = 10,
             tooltips = tooltips
        };
    }

    static string OnRequestAttribute(string attrName)
    {
        if (EGame.i.getLocalPlayer() == null)
        {
            Debug.LogError("Requesting attributes from a null player?!");
            // Failures return the literal text "null" rather than a null reference, because the
            // handler's result is always a string.
            return "null";
        }

        PlayerAttribute attr = PlayerAttribute.Count;
        try
        {
            attr = (PlayerAttribute)(byte)Enum.Parse(typeof(PlayerAttribute), attrName, true);
        } catch
        {
            Debug.LogError("OnRequestAttribute invalid attribute: " + attrName);
            return "null";
            
        }

        // Attribute values reach the view already formatted as strings by attributes.Get.
        return EGame.i.getLocalPlayer().Stats.attributes.Get(attr);
    }
    public static void SendAllKnowledges()
    {
        // This relies on KnowledgeCategory values running contiguously from 0 up to Count, because
        // each index is cast straight back to a category.
        KnowledgeCategory[] allCategories = new KnowledgeCategory[(int)KnowledgeCategory.Count];
        for (int i = 0; i < allCategories.Length; i++)
        {
            allCategories[i] = ((KnowledgeCategory)(byte)i);
        }
        SendKnowledgesChange(allCategories);
        
    }

    /// <summary>
    /// Every info is computed before the lambda is created, so the array captured by the lambda
    /// holds values from the moment of this call.
    /// </summary>
    public static void SendKnowledgesChange(KnowledgeCategory[] categories)
    {
        //Get all the updated infos
        KnowledgeInfo[] infos = new KnowledgeInfo[categories.Length];
        for (int i = 0; i < categories.Length; i++)
        {
            infos[i] = GetKnowledgeInfo(categories[i]);
        }
        //Throw it back over
        ThreadEvents.Main(() => UIManager.v.TriggerEvent("onKnowledgesChange", infos));
    }
    /// <summary>
    /// Uses the same event name as the batch method but sends a single info. GetKnowledgeInfo sits
    /// inside the lambda, so it runs whenever ThreadEvents.Main runs the lambda, not at this call.
    /// </summary>
    public static void SendKnowledgeChange(KnowledgeCategory category)
    {
        ThreadEvents.Main(() => UIManager.v.TriggerEvent("onKnowledgesChange", GetKnowledgeInfo(category)));
    }

    /// <summary>
    /// Sends one KnowledgeSetupInfo per rank of every visible category, in the order of
    /// orderedAndVisibleCategories. Ranks are numbered from 1 in the order of
    /// Research.sortedKnowledgeData. Each rank lists the result items of its schematics along with
    /// recipe tooltips.
    /// </summary>
    public static void SendAllKnowledgeSetupInfos()
    {

        List<KnowledgeSetupInfo> ksetups = new List<KnowledgeSetupInfo>();

        for (int i = 0; i < orderedAndVisibleCategories.Length; i++)
        {
            List<KnowledgeData> allData = Research.sortedKnowledgeData[(int)orderedAndVisibleCategories[i]];
            List<ItemSlotInfo> slotInfos = new List<ItemSlotInfo>();
            for (int j = 0; j < allData.Count; j++)
            {
                // One list is reused for every rank. ToArray copies its contents into the setup
                // entry before the next Clear.
                slotInfos.Clear();
                for (int s = 0; s < allData[j].schematicGUIDs.Length; s++)
                {
                    // Schematic GUIDs that the database cannot resolve to SchematicData are
                    // skipped, so a rank can end up with fewer slots than GUIDs.
                    SchematicData schemaData = EGame.i.getDatabase().getTangible<SchematicData>(allData[j].schematicGUIDs[s]);
                    if (schemaData != null)
                    {
                        Item item = new Item()
                        {
                            TangibleGUID = schemaData.result
                        };
                        if (item != null)
                        {
                            slotInfos.Add(GetItemAndRecipeInfo(item, schemaData, true));
                        }
                    }
                }

                ksetups.Add(new KnowledgeSetupInfo()
                    {
                        category = orderedAndVisibleCategories[i].ToString(),
                        rank = j + 1,
                        unlocked = EGame.i.getLocalPlayer().Stats.research.UnlockedKnowledges[(int)orderedAndVisibleCategories[i]],
                        unlockedCategory = allData[j].unlockedCategory + string.Empty,
                        name = allData[j].name,
                        iconPath = allData[j].icon,
                        itemSlotList = slotInfos.ToArray()
                    });
            }
        }

        ThreadEvents.Main(() => {
            // The list is turned into an array when the lambda runs, so it includes every entry
            // added above.
            KnowledgeSetupInfo[] ksetup = ksetups.ToArray();
            UIManager.v.TriggerEvent("onKnowledgeSetupChange", ksetup);
        });
    }
    public static void SendAllUpgrades()
    {
        // As with knowledge, this assumes PlayerUpgrade values are contiguous from 0 to Count.
        PlayerUpgrade[] allUpgrades = new PlayerUpgrade[(int)PlayerUpgrade.Count];
        for (int i = 0; i < allUpgrades.Length; i++)
        {
            allUpgrades[i] = ((PlayerUpgrade)i);
        }
        SendUpgradesChange(allUpgrades);

    }

    public static void SendUpgradesChange(PlayerUpgrade[] upgrades)
    {
        UpgradeInfo[] infos = new UpgradeInfo[upgrades.Length];
        for (int i = 0; i < infos.Length; i++)
        {
            infos[i] = GetUpgradeInfo(upgrades[i]);
        }
        ThreadEvents.Main(() => UIManager.v.TriggerEvent("onUpgradesChange", infos));
    }

    public static void SendUpgradeChange(PlayerUpgrade upgrade)
    {
        // Like SendKnowledgeChange, this sends one info under the batch event name, computed when
        // the lambda runs.
        ThreadEvents.Main(() => UIManager.v.TriggerEvent("onUpgradesChange", GetUpgradeInfo(upgrade)));
    }

    public static void SendAllAttributes()
    {
        if (UIManager.v == null)
            return;

        // Builds two parallel arrays, where index i holds the name and the current string value of
        // the same attribute.
        string[] attrNames = new string[(int)PlayerAttribute.Count];
        string[] newValues = new string[(int)PlayerAttribute.Count];

        //fill with data
        for (int i = 0; i < (int)PlayerAttribute.Count; i++)
        {
            attrNames[i] = ((PlayerAttribute)(byte)i).ToString();
            newValues[i] = EGame.i.getLocalPlayer().Stats.attributes.Get((PlayerAttribute)(byte)i);
        }

        ThreadEvents.Main(()=>UIManager.v.TriggerEvent("onAttributesChange", attrNames, newValues));
    }

    /// <summary>
    /// newValues must line up by index with attrs. This method converts only the names and forwards
    /// the values unchanged.
    /// </summary>
    public static void SendAttributes(PlayerAttribute[] attrs, string[] newValues)
    {
        if (UIManager.v == null)
            return;

        string[] attrNames = new string[attrs.Length];

        //fill with data
        for (int i = 0; i < attrNames.Length; i++)
        {
            attrNames[i] = attrs[i].ToString();
        }
        ThreadEvents.Main(()=>UIManager.v.TriggerEvent("onAttributesChange", attrNames, newValues));
    }

    public static void SendAttrChange(PlayerAttribute attr, string newValue)
    {
        if (UIManager.v == null)
            return;
        // Sends single strings on the same event name the batch methods use for arrays.
        ThreadEvents.Main(()=>UIManager.v.TriggerEvent("onAttributesChange", attr + string.Empty, newValue));
    }

    public static void SendHealthChange(int currentHealth, int maxHealth)
    {
        if (UIManager.v == null)
            return;

        ThreadEvents.Main(()=>UIManager.v.TriggerEvent("onHealthChange", currentHealth, maxHealth));
    }
    
    public static void SendEnergyChange(int currentEnergy, int maxEnergy)
    {
        if (UIManager.v == null)
            return;

        ThreadEvents.Main(() => UIManager.v.TriggerEvent("onEnergyChange", currentEnergy, maxEnergy));
    }

    public static void SendShieldChange(int currentShield, int maxShield)
    {
        if (UIManager.v == null)
            return;
        ThreadEvents.Main(() => UIManager.v.TriggerEvent("onShieldChange", currentShield, maxShield));
    }

    public static void SendExposureChange(float currentExposure, float maxExposure)
    {
        if (UIManager.v == null)
            return;
        ThreadEvents.Main(() => UIManager.v.TriggerEvent("onExposureChange", currentExposure, maxExposure));
    }

    /// <summary>
    /// Flattens every saved lore page into five parallel arrays, so index k in each array describes
    /// the same page. Each saved page becomes one entry, in save order.
    /// </summary>
    public static void SendAllCodexes()
    {
        PlayerEntity local = EGame.i.getLocalPlayer();
        List<string> bookGUID = new List<string>();
        List<string> bookTitle = new List<string>();
        List<int> page = new List<int>();
        List<string> pageTitle = new List<string>();
        List<string> pageBody = new List<string>();

        foreach(LoreSave save in local.Stats.codex.lores)
        {
            LoreData book = EGame.i.getDatabase().getTangible<LoreData>(save.guid);
            foreach(byte p in save.pages)
            {
                // Saved page numbers beyond the entry's current page count are skipped, so the
                // arrays never point past the end of book.pages.
                if (p < 0 || p >= book.pages.Length)
                    continue;
                else
                {
                    bookGUID.Add(save.guid);
                    bookTitle.Add(book.name);
                    page.Add((int)p);
                    pageTitle.Add(book.pages[p].title);
                    pageBody.Add(book.pages[p].body);
                }
            }
        }
        AddCodexes(bookGUID.ToArray(), bookTitle.ToArray(), page.ToArray(), pageTitle.ToArray(), pageBody.ToArray());
    }


    /// <summary>
    /// Shares its event name with AddCodex. The view receives arrays from this method and single
    /// values from AddCodex.
    /// </summary>
    public static void AddCodexes(string[] bookGUID, string[] bookTitle, int[] page, string[] pageTitle, string[] pageBody)
    {
        ThreadEvents.Main(() => UIManager.v.TriggerEvent("OnCodexEntriesUpdate", bookGUID, bookTitle, page, pageTitle, pageBody));
    }

    public static void AddCodex(string bookGUID, string bookTitle, int page, string pageTitle, string pageBody)
    {
        ThreadEvents.Main(()=> UIManager.v.TriggerEvent("OnCodexEntriesUpdate", bookGUID, bookTitle, page, pageTitle, pageBody));
    }

    public static void SendAllAmmo()
    {
        if (EGame.i.getLocalPlayer() == null)
            return;

        AmmoCache cache = EGame.i.getLocalPlayer().Container.ammoCache;

        // These four arrays are parallel and indexed by AmmoType value, so AmmoType must be
        // contiguous from 0 to Count.
        string[] ammoTypes = new string[(int)AmmoType.Count];
        int[] current = new int[(int)AmmoType.Count];
        int[] max = new int[(int)AmmoType.Count];
        ElementLayoutInfo[] infos = new ElementLayoutInfo[(int)AmmoType.Count];
        for (int i = 0; i < (int)AmmoType.Count; i++)
        {
            AmmoType type = (AmmoType)(byte)i;
            ammoTypes[i] = type + string.Empty;
            current[i] = cache.GetAmmoCurrent(type);
            max[i] = cache.GetAmmoMax(type);

            Item item = new Item();
            // Each ammo type gets its tooltip from a one-charge item of the GUID chosen here. A
            // type with no case keeps the default Item.
            switch (type)
            {
                case AmmoType.Bullet:
                    item.Set(new Item{ TangibleGUID="tan1000019", Charges = 1}, false);
                    break;
                case AmmoType.Canister:
                    item.Set(new Item { TangibleGUID="tan1000051", Charges = 1}, false);
                    break;
                case AmmoType.ECell:
                    item.Set(new Item { TangibleGUID="tan1000020", Charges = 1}, false);
                    break;
                case AmmoType.Rocket:
                    item.Set(new Item { TangibleGUID="tan1000048", Charges = 1}, false);
                    break;
                case AmmoType.Shell:
                    item.Set(new Item { TangibleGUID="tan1000015", Charges = 1}, false);
                    break;
                case AmmoType.Phase:
                    item.Set(new Item { TangibleGUID="tan1000019", Charges = 1}, false);
                    break;
            }
            
            
            //Fake it
            infos[i] = TangibleData.GetToolTip(item, true).GetInfoObject();
        }

        SendAmmoChanges(ammoTypes, current, max, infos);
    }

    public static void SendAmmoChanges(string[] ammoTypes, int[] current, int[] max, ElementLayoutInfo[] layouts)
    {
        ThreadEvents.Main(()=>UIManager.v.TriggerEvent("OnAmmoCacheUpdate", ammoTypes, current, max, layouts));
    }

    public static void SendAmmoChange(AmmoType ammoType)
    {
        if (EGame.i.getLocalPlayer() == null)
            return;

        AmmoCache cache = EGame.i.getLocalPlayer().Container.ammoCache;

        // An empty string takes the place of the tooltip that SendAmmoChanges sends, so this
        // update carries counts only.
        ThreadEvents.Main(()=>UIManager.v.TriggerEvent("OnAmmoCacheUpdate", ammoType + string.Empty, cache.GetAmmoCurrent(ammoType), cache.GetAmmoMax(ammoType),string.Empty));
    }

    public static void SendClipChange(AmmoType ammoType, int clipCurrent, int clipMax)
    {
        // AmmoType.Count serves as the no-ammo case: the view gets "NOAMMO" with zeros. This check
        // runs before the player check, so it is sent even without a local player.
        if (ammoType == AmmoType.Count)
        {
            ThreadEvents.Main(()=>UIManager.v.TriggerEvent("OnCurrentClipUpdate", "NOAMMO", 0, 0, 0, 0));
            return;
        }
        if (EGame.i.getLocalPlayer() == null)
            return;

        AmmoCache cache = EGame.i.getLocalPlayer().Container.ammoCache;

        ThreadEvents.Main(()=>UIManager.v.TriggerEvent("OnCurrentClipUpdate", ammoType+string.Empty, clipCurrent, clipMax, cache.GetAmmoCurrent(ammoType), cache.GetAmmoMax(ammoType)));
    }

    public static void SendCryorods()
    {
        if (EGame.i.getLocalPlayer() == null)
            return;

        // If the player's bound pod is not found, the count shown is the master pod's.
        Cryopod boundPod = EGame.i.GetPod(EGame.i.getLocalPlayer().boundPod);
        if (boundPod == null)
            boundPod = EGame.i.GetMasterPod();

        ThreadEvents.Main(()=> UIManager.v.TriggerEvent("OnCryorodCountUpdate", boundPod.Rods));
    }

    public static void SendKitCount(int kits)
    {
        ThreadEvents.Main(()=> { Debug.Log("kit count " + kits); UIManager.v.TriggerEvent("OnKitCountUpdate", kits); } );
    }

    public static void ShowCodexBook(string book)
    {
        Debug.Log("Showing codex book " + book);
        ThreadEvents.Main(()=> { UIManager.v.TriggerEvent("OnShowHUD", "Codex");
        UIManager.v.TriggerEvent("OnViewCodexEntries", book); });
    }

    /// <summary>
    /// Opens a confirmation dialog, and only if the player has some science XP. The amount is the
    /// smaller of the available XP and the XP the category's next rank needs. For example, 500
    /// available and 200 needed gives 200, while 150 available and 200 needed gives 150.
    /// </summary>
    public static void OnScienceSpend(string category)
    {
        // Unlike the request handlers, this parse is case-sensitive and has no try/catch, so
        // category must match an enum name exactly.
        KnowledgeCategory kc = (KnowledgeCategory)(byte)Enum.Parse(typeof(KnowledgeCategory), category);

            if (EGame.i.getLocalPlayer().Stats.attributes[PlayerAttribute.ScienceXP] > 0)
            {
                int scienceXP = (int)EGame.i.getLocalPlayer().Stats.attributes[PlayerAttribute.ScienceXP];
                int neededXP = (int)EGame.i.getLocalPlayer().Stats.research.GetNextRankXPRequired(kc);
                int spendXP = scienceXP;
                if (neededXP < scienceXP)
                {
                    spendXP = neededXP;


                }
                PopupDialogUI.Open(new PopupDialog()
                {
                    title = "SCIENCE",
                    body = "Would you like to spend " + spendXP + " SCIENCE XP on SCIENCE - " + category + "?",
                    buttons = new string[] { "Yes!", "After I research the things!" },
                    onDialogEvent = (buttonIndex) =>
                    {
                        // Button 0 is "Yes!". Any other button closes the dialog without spending.
                        // neededXP, scienceXP and spendXP are the values captured when the dialog
                        // opened.
                        if (buttonIndex == 0)
                        {
                            // The stat progresses only when the available XP exceeded the need,
                            // which means the spend was capped at neededXP.
                            if (neededXP < scienceXP)
                            {
                                SteamAPI.CSteamAchievements_ProgressStat("PR_4_1");
                            }
                            EGame.i.getLocalPlayer().Stats.ConsumeScienceXP(spendXP);

                            // The XP is consumed locally in both cases. A client sends the
                            // research XP through its network component, while a non-client adds
                            // it to research directly.
                            if (gc.net.IsClient)
                                EGame.i.getLocalPlayer().Network.AddResearchXP(kc, (uint)spendXP);
                            else
                                EGame.i.getLocalPlayer().Stats.research.AddXP(kc, (uint)spendXP);
                        }

                    }
                });
            }

    }

    public static void SendTutorialHelp(float offsetX, float offsetY, string helpText)
    {
        ThreadEvents.Main(()=> UIManager.v.TriggerEvent("onDisplayHelpInfo", offsetX, offsetY, helpText));
    }

    /// <summary>
    /// Returns the item's tooltip with a "Requires:" header and one line per requirement in the
    /// form "amount type". The slot icon comes from the item, not from the schematic.
    /// </summary>
    public static ItemSlotInfo GetItemAndRecipeInfo(Item item, SchematicData schemData, bool addIcon = false)
    {
        ElementLayout layout = TangibleData.GetToolTip(item, addIcon);
        layout.AddParagraph("Requires:", "helpHeader");
        for (int i = 0; i < schemData.requirements.Length; i++)
        {
            layout.AddParagraph(schemData.requirements[i].amount + " " +schemData.requirements[i].type, "helpHeader");
        }

        return new ItemSlotInfo() { icon = TangibleData.GetItemIconInfo(item), tooltip = layout.GetInfoObject() };
    }

}
