# Checks the W-2 and W-3 forms of a transport: the README's example.
print "W-2 rows: " ($F_W2_SSA count)

define ssn
    if $VALUE is not rx equal to "^\d{3}-\d{2}-\d{4}$"
        fail
    end if
end define

$stateTotal = 0
# skip drops the company row (item 0)
loop ($F_W2_SSA skip) as $row
    $ssn = get-item-value $row "SSN"
    validate $ssn is ssn error "https://example.com/help/ssn" "SSN must look like 123-45-6789"
    $wages = get-item-value $row "Federal Wages"
    validate $wages is decimal-currency error "https://example.com/help/wages" "Federal wages must be an amount"
    $withheld = get-item-value $row "Federal Withheld"
    if $withheld is greater than $wages
        create-error "https://example.com/help/withheld" (str-combine "Withheld " $withheld " exceeds wages " $wages)
    end if
    $stateWages = get-item-value $row "E1StateWages"
    $stateTotal = $stateTotal + $stateWages
end loop

$w3 = get-at $F_W3_SSA 0
$w3StateWages = get-item-value $w3 "State Wages"
if $w3StateWages is not equal to $stateTotal
    create-warn "https://example.com/help/w3" "W-3 state wages differ from the W-2 total"
end if
print "W-2 state wages: " $stateTotal
