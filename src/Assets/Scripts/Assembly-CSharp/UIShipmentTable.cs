/*
 * Grid of shippable resources. Each row has a name label, a current-quantity label and an integer
 * input for the requested amount. ReadManifest loads the inputs from a resource list and
 * WriteManifest turns them back into one, while ReadInventory fills the quantity labels and
 * switches the table to its full layout. Layout chooses between a full grid with quantities and a
 * sparse grid without them, taking every size from the tweak group. The three widget lists stay
 * parallel to m_ShippableResources, index for index.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIShipmentTable : MonoBehaviour
{
    public bool m_ShowContents;

    private List<Resource> m_ShippableResources;
    private List<UILabel> m_LabelNames;
    private List<UILabel> m_LabelQuantities;
    private List<UIInput> m_Inputs;

    static public UIShipmentTable Create(Transform parent)
    {
        // A 1x1 marker widget anchors the table; every row widget is parented to it, so moving the
        // table moves them all.
        UIWidget marker = Utils.LoadUIWidget(parent, "Shipment Table");
        marker.width = 1;
        marker.height = 1;

        UIShipmentTable shipment = marker.gameObject.AddComponent<UIShipmentTable>();

        shipment.m_Inputs = new List<UIInput>();
        shipment.m_LabelNames = new List<UILabel>();
        shipment.m_LabelQuantities = new List<UILabel>();

        shipment.m_ShippableResources = new List<Resource>()
        {
            Resource.COAL,
            Resource.FOOD,
            Resource.ENERGY,
            Resource.IRON,
            Resource.PAPERWORK,
            Resource.STEEL,
            Resource.STONE,
            Resource.TOOL,
            Resource.TRASH,
            Resource.WOOD,
            Resource.WEAPONS
        };

        // One row per resource is added in the same order to all three lists, so index i in each
        // list refers to m_ShippableResources[i].
        for (int i = 0; i < shipment.m_ShippableResources.Count; i++)
        {
            UIInput input = Utils.LoadUIInputSmall(marker.transform);
            UILabel resName = Utils.LoadUITextCommon(marker.transform);
            UILabel resCount = Utils.LoadUITextCommon(marker.transform);

            input.validation = UIInput.Validation.Integer;
            input.defaultText = "0";

            resName.alignment = NGUIText.Alignment.Right;
            resName.text = Utils.GetDescription(shipment.m_ShippableResources[i]);

            resCount.alignment = NGUIText.Alignment.Right;
            // Quantity labels carry a trailing slash, which ReadInventory keeps when it writes the
            // real count.
            resCount.text = "0" + "/";

            input.value = "0";

            shipment.m_LabelNames.Add(resName);
            shipment.m_LabelQuantities.Add(resCount);
            shipment.m_Inputs.Add(input);
        }

        return shipment;
    }

    //cols wide, rows tall
    public void Layout()
    {
        var skin = Tweak.GetGroup("UI Shipment Table");
        skin.Listen(gameObject, "Layout");

        // Within this class only ReadInventory sets this flag, and only to true, so a table that
        // has read an inventory stays in the full layout.
        if (m_ShowContents)
        {
            int cols = (int)skin["Full Columns"];
            int rows = (int)skin["Full Height"];
            int width = (int)skin["Full Width"];
            int labelX = (int)skin["Full Label X"];
            int quantX = (int)skin["Full Quant X"];
            int inputX = (int)skin["Full Input X"];
            int labelWidth = (int)skin["Full Label Width"];
            int inputWidth = (int)skin["Full Input Width"];
            int quantWidth = (int)skin["Full Quant Width"];

            Utils.GenerateGrid(m_ShippableResources.Count, cols, Vector3.zero, width, rows,
                delegate (int index, Vector3 pos)
                {
                    // Reactivates the quantity labels that the sparse layout hides.
                    m_LabelQuantities[index].gameObject.SetActive(true);
                    m_LabelNames[index].width = labelWidth;
                    m_Inputs[index].GetComponent<UISprite>().width = inputWidth;
                    m_LabelQuantities[index].width = quantWidth;
                    m_LabelQuantities[index].transform.localPosition = pos + Science.UnitX * quantX;
                    m_LabelNames[index].transform.localPosition = pos + Science.UnitX * labelX;
                    m_Inputs[index].transform.localPosition = pos + Science.UnitX * inputX;
                }
            );
        }
        else
        {
            int cols = (int)skin["Sparse Columns"];
            int rows = (int)skin["Sparse Height"];
            int width = (int)skin["Sparse Width"];
            int labelX = (int)skin["Sparse Label X"];
            int inputX = (int)skin["Sparse Input X"];
            int labelWidth = (int)skin["Sparse Label Width"];
            int inputWidth = (int)skin["Sparse Input Width"];

            Utils.GenerateGrid(m_ShippableResources.Count, cols, Vector3.zero, width, rows,
                delegate (int index, Vector3 pos)
                {
                    m_LabelNames[index].width = labelWidth;
                    m_Inputs[index].GetComponent<UISprite>().width = inputWidth;
                    m_LabelQuantities[index].gameObject.SetActive(false);
                    m_LabelNames[index].transform.localPosition = pos + Science.UnitX * labelX;
                    m_Inputs[index].transform.localPosition = pos + Science.UnitX * inputX;
                }
            );
        }

    }

    //purely for refresh
    public void ReadInventory(Inventory inv)
    {
        // The flag is set before Layout so the counts written below land in the full layout with
        // quantity labels visible.
        m_ShowContents = true;

        //update counts
        for (int i = 0; i < m_ShippableResources.Count; i++)
        {
            Resource res = m_ShippableResources[i];
            m_LabelQuantities[i].text = inv.GetCountForType(res).ToString() + "/";
        }

        Layout();
    }

    //fills the inputs from the given manifest
    public void ReadManifest(List<ResourceCount> manifest)
    {
        for (int i = 0; i < m_ShippableResources.Count; i++)
        {
            Resource res = m_ShippableResources[i];
            int count = 0;
            // The first manifest entry for a resource wins; resources missing from the manifest
            // show 0, and manifest resources outside the table are ignored. With the default
            // mission, iron shows 25 and coal 0.
            for (int j = 0; j < manifest.Count; j++)
            {
                if (manifest[j].m_Resource == res)
                {
                    count = manifest[j].m_Count;
                    break;
                }
            }

            m_Inputs[i].value = count.ToString();
        }
    }

    //called when we want to know how many resources we are expected to have in send
    public void WriteManifest(ref List<ResourceCount> manifest)
    {
        // The caller's list is cleared and refilled in place, so it must not be null.
        manifest.Clear();

        for (int i = 0; i < m_ShippableResources.Count; i++)
        {
            Resource res = m_ShippableResources[i];
            int count = 0;
            // Non-numeric, zero and negative inputs are skipped: inputs "25", "0" and "" produce a
            // single entry. Entries follow table order.
            if (int.TryParse(m_Inputs[i].value, out count))
            {
                if (count > 0)
                {
                    ResourceCount resCount = new ResourceCount(res, count);
                    manifest.Add(resCount);
                }
            }
        }
    }
}
