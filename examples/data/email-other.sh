#!/bin/sh
# Example 3rd-party email program (OtherApplication of email-other.xml): "sends" the BELMEVELEmail XML it is given
# by copying the attachment it names, then the XML itself, into the outbox $DRAROVIK_OUTBOX (default <temp>/DraroVik_Outbox).
out=${DRAROVIK_OUTBOX:-${TMPDIR:-/tmp}/DraroVik_Outbox}
attachment=$(sed -n 's/.*<Attachment><!\[CDATA\[\(.*\)]]><\/Attachment>.*/\1/p' "$1")
mkdir -p "$out" && cp "$attachment" "$out/" && cp "$1" "$out/$(basename "$1" .tmp).xml"
