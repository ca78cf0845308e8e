define variable hCredit as handle no-undo.
RUN bo/SalesOrder/CreditCheck.p PERSISTENT SET hCredit.
