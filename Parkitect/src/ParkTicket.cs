/*
 * Ticket item that is never serialized and whose description shows the price paid.
 */
using UnityEngine;

[DontSerialize]
public class ParkTicket : Item {

    [System.NonSerialized]
    public float pricePaid;

    public override string getDescription() {
        return I18N.GetString( "{0}, bought for {1}", getColorizedName(), TextUtility.formatMoney( pricePaid ) );
    }
}
